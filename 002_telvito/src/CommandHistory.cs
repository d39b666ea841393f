/*
 * Keeps up to 200 command strings, newest first, read from cmdhistory.txt in the parameter folder
 * at construction and written back by the finalizer. Add moves an existing entry to the front
 * instead of duplicating it, while ForceAdd inserts without that check. index is the browsing
 * cursor: any insertion resets it to -1, and GetHistoryUp and GetHistoryDown step it toward older
 * or newer entries, clamped to the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace telvito
{
    /// <summary>
    /// コマンドの過去履歴を保存するもの
    /// </summary>
    public class CommandHistory
    {
        /// <summary>
        /// -1 means not browsing, so the first GetHistoryUp lands on entry 0, the newest.
        /// </summary>
        int index;
        const int MAX_HISTORY = 200;
        List<string> history = new List<string>();

        /// <summary>
        /// 新規つくるやつ(前の情報読み込み)
        /// </summary>
        public CommandHistory()
        {
            string fileName = Global.AppParameterPath + "\\cmdhistory.txt";
            // If the file is missing or unreadable, the history keeps whatever was read before the
            // failure.
            try
            {
                using (StreamReader sr = new StreamReader(fileName))
                {
                    // Empty lines are skipped.
                    while (sr.Peek() > -1)
                    {
                        string tmp = sr.ReadLine();
                        if (String.IsNullOrEmpty(tmp))
                        {
                            continue;
                        }
                        history.Add(tmp);
                    }
                    sr.Close();
                }
            }

            catch
            {
            }
            index = -1;
            Global.ForcedGC();
        }
        /// <summary>
        ///  消えるやつ(現状を保存する)
        /// </summary>
        ~CommandHistory()
        {
            // Runs when the object is finalized; it overwrites the whole file, and any write error
            // is swallowed.
            string fileName = Global.AppParameterPath + "\\cmdhistory.txt";
            try
            {
                using (StreamWriter sw = new StreamWriter(fileName, false))
                {
                    foreach (string s in history)
                    {
                        sw.WriteLine(s);
                    }
                    sw.Close();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 新規に履歴を履歴に入れる
        /// </summary>
        /// <param name="txt">入れる履歴</param>
        public void Add(string txt)
        {
            // Empty input stores nothing but still ends browsing.
            if (String.IsNullOrEmpty(txt))
            {
                index = -1;
                return;
            }
            if (history.IndexOf(txt) != -1)
            {
                // Remove drops only the first match, so duplicates added through ForceAdd can
                // remain.
                history.Remove(txt);
            }
            ForceAdd(txt);
        }
        /// <summary>
        /// 引数を、無条件に(重複可能)リストに入れる
        /// </summary>
        /// <param name="txt"></param>
        public void ForceAdd(string txt)
        {
            // At 200 entries the oldest (last) one is dropped before the new one goes in at the
            // front.
            if (MAX_HISTORY <= history.Count)
                history.RemoveAt(history.Count - 1);
            index = -1;
            history.Insert(0, txt);
        }

        /// <summary>
        /// 履歴を1前に進める
        /// </summary>
        /// <returns>進めた場所の履歴</returns>
        public string GetHistoryUp()
        {
            index++;
            index = Math.Min(index, MAX_HISTORY);
            // Example: with 3 entries and index 2, Up gives 3, which clamps back to 2. With an
            // empty list this gives -1, the Max lifts it to 0, and GetHistory returns "".
            index = Math.Min(index, history.Count - 1);
            index = Math.Max(index, 0);
            return GetHistory(index);
        }
        /// <summary>
        /// 履歴を1過去にすすめる
        /// </summary>
        /// <returns>過去にすすめた箇所の文字列</returns>
        public string GetHistoryDown()
        {
            // Down from 0 stays at 0; with an empty list index ends at -1 and the result is "".
            index--;
            index = Math.Max(index, 0);
            index = Math.Min(index, history.Count - 1);
            return GetHistory(index);
        }
        /// <summary>
        /// 指定場所の履歴を取得する
        /// </summary>
        /// <param name="index">指定場所</param>
        /// <returns>入力途中箇所の文字列</returns>
        public string GetHistory(int index)
        {
            // Any out-of-range index returns "" instead of throwing.
            try
            {
                return history[index];
            }
            catch
            {
                return "";
            }
        }
    }
}
