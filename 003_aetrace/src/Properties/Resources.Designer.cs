namespace aetrace.Properties {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使われているキャッシュされた ResourceManager のインスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("aetrace.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        ///   すべてのリソース参照に対してこの厳密に型指定されたリソース クラスを使用して、
        ///   現在のスレッドのカルチャをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   追加 に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string Add {
            get {
                return ResourceManager.GetString("Add", resourceCulture);
            }
        }
        
        /// <summary>
        ///   アドレス絞り込み条件アドレスが一致しない場合、データに含まれるスレーブアドレスが一致しない場合にデータを除外 に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string AddressCondition {
            get {
                return ResourceManager.GetString("AddressCondition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ポートに類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string CommPort {
            get {
                return ResourceManager.GetString("CommPort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   通信設定に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string CommSetting {
            get {
                return ResourceManager.GetString("CommSetting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   条件に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string Condition {
            get {
                return ResourceManager.GetString("Condition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   データに類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string Data {
            get {
                return ResourceManager.GetString("Data", resourceCulture);
            }
        }
        
        /// <summary>
        ///   削除に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   エラーに類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ポートに類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string ForcedScan {
            get {
                return ResourceManager.GetString("ForcedScan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   編集に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string MenuEdit {
            get {
                return ResourceManager.GetString("MenuEdit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   aetermにコピーに類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string MenuEditCopyToAetarm {
            get {
                return ResourceManager.GetString("MenuEditCopyToAetarm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   C言語でコピーに類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string MenuEditCopyToCLanguage {
            get {
                return ResourceManager.GetString("MenuEditCopyToCLanguage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   CVSにコピーに類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string MenuEditCopyToCsv {
            get {
                return ResourceManager.GetString("MenuEditCopyToCsv", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Xlsxにコピーに類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string MenuEditCopyToXlsx {
            get {
                return ResourceManager.GetString("MenuEditCopyToXlsx", resourceCulture);
            }
        }
        
        /// <summary>
        ///   送受信差分変換に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string MenuEditSendReceiveExchange {
            get {
                return ResourceManager.GetString("MenuEditSendReceiveExchange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ファイルに類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string MenuFile {
            get {
                return ResourceManager.GetString("MenuFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   閉じるに類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string MenuFileExit {
            get {
                return ResourceManager.GetString("MenuFileExit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   エクスポートに類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string MenuFileExport {
            get {
                return ResourceManager.GetString("MenuFileExport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   開くに類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string MenuFileOpen {
            get {
                return ResourceManager.GetString("MenuFileOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   上書き保存に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string MenuFileSave {
            get {
                return ResourceManager.GetString("MenuFileSave", resourceCulture);
            }
        }
        
        /// <summary>
        ///   名前を付けて保存に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string MenuFileSaveAs {
            get {
                return ResourceManager.GetString("MenuFileSaveAs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ヘルプに類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string MenuHelp {
            get {
                return ResourceManager.GetString("MenuHelp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   スキャン中断に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string MenuHelpAbort {
            get {
                return ResourceManager.GetString("MenuHelpAbort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   通信デバイスの設定に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string OpenDeviceManager {
            get {
                return ResourceManager.GetString("OpenDeviceManager", resourceCulture);
            }
        }
        
        /// <summary>
        ///   開くに類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string OpenTrace {
            get {
                return ResourceManager.GetString("OpenTrace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   次のﾍﾟｰｼﾞ↓に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string PageNext {
            get {
                return ResourceManager.GetString("PageNext", resourceCulture);
            }
        }
        
        /// <summary>
        ///   次のﾍﾟｰｼﾞ↑に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string PagePrev {
            get {
                return ResourceManager.GetString("PagePrev", resourceCulture);
            }
        }
        
        /// <summary>
        ///   データ取込み時にForcedScan変更注意 に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string RateWarning {
            get {
                return ResourceManager.GetString("RateWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   トレースデータ取込みに類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string Reader {
            get {
                return ResourceManager.GetString("Reader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   トレースデータ取込みを終了しますか？に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string ReaderExit {
            get {
                return ResourceManager.GetString("ReaderExit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   読出しｻｲｽﾞに類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string ReadSize {
            get {
                return ResourceManager.GetString("ReadSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   再読込に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string Refresh {
            get {
                return ResourceManager.GetString("Refresh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   リセットに類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string Reset {
            get {
                return ResourceManager.GetString("Reset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   スキャン中に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string Scanning {
            get {
                return ResourceManager.GetString("Scanning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   対象に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SearchTargetMasterSlave {
            get {
                return ResourceManager.GetString("SearchTargetMasterSlave", resourceCulture);
            }
        }
        
        /// <summary>
        ///   シリアルポートを選択してください。に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SelectCommPort {
            get {
                return ResourceManager.GetString("SelectCommPort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ポイントNoを入力してください。に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SelectionSendReceiveExchangePoint {
            get {
                return ResourceManager.GetString("SelectionSendReceiveExchangePoint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   通信ﾚｰﾄ設定を選択してください。に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SelectRateSetting {
            get {
                return ResourceManager.GetString("SelectRateSetting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   絞込みに類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string Serach {
            get {
                return ResourceManager.GetString("Serach", resourceCulture);
            }
        }
        
        /// <summary>
        ///   受信日付に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachItemDate {
            get {
                return ResourceManager.GetString("SerachItemDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   判定に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachItemError {
            get {
                return ResourceManager.GetString("SerachItemError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Noに類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachItemNo {
            get {
                return ResourceManager.GetString("SerachItemNo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   応答ﾃﾞｰﾀ<Addr>に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachItemRAddress {
            get {
                return ResourceManager.GetString("SerachItemRAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   応答ﾃﾞｰﾀ<Data>に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachItemRData {
            get {
                return ResourceManager.GetString("SerachItemRData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   応答ﾃﾞｰﾀ<Length>に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachItemRLength {
            get {
                return ResourceManager.GetString("SerachItemRLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   応答ﾃﾞｰﾀ<Status>に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachItemRStatus {
            get {
                return ResourceManager.GetString("SerachItemRStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   要求ﾃﾞｰﾀ<Addr>に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachItemSAddress {
            get {
                return ResourceManager.GetString("SerachItemSAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   要求ﾃﾞｰﾀ<Command>に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachItemSCommand {
            get {
                return ResourceManager.GetString("SerachItemSCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   要求ﾃﾞｰﾀ<Data>に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachItemSData {
            get {
                return ResourceManager.GetString("SerachItemSData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   応答内容に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachItemSlaveMessage {
            get {
                return ResourceManager.GetString("SerachItemSlaveMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   応答ﾃﾞｰﾀ<SlaveRData1>に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachItemSlaveRData1 {
            get {
                return ResourceManager.GetString("SerachItemSlaveRData1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   応答ﾃﾞｰﾀ<SlaveRData2>に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachItemSlaveRData2 {
            get {
                return ResourceManager.GetString("SerachItemSlaveRData2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   要求ﾃﾞｰﾀ<SlaveSData1>に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachItemSlaveSData1 {
            get {
                return ResourceManager.GetString("SerachItemSlaveSData1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   要求ﾃﾞｰﾀ<SlaveSData2>に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachItemSlaveSData2 {
            get {
                return ResourceManager.GetString("SerachItemSlaveSData2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   要求ﾃﾞｰﾀ<Length>に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachItemSLength {
            get {
                return ResourceManager.GetString("SerachItemSLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Addressに類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachTargetMember {
            get {
                return ResourceManager.GetString("SerachTargetMember", resourceCulture);
            }
        }
        
        /// <summary>
        ///   -128～127に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachTerms1bSined {
            get {
                return ResourceManager.GetString("SerachTerms1bSined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   0～255に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachTerms1bUnsined {
            get {
                return ResourceManager.GetString("SerachTerms1bUnsined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   -32768～32767に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachTerms2bSined {
            get {
                return ResourceManager.GetString("SerachTerms2bSined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   0～65535に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachTerms2bUnsined {
            get {
                return ResourceManager.GetString("SerachTerms2bUnsined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   -2147483648～2147483647に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachTerms4bSined {
            get {
                return ResourceManager.GetString("SerachTerms4bSined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   0～4,294,967,295に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachTerms4bUnsined {
            get {
                return ResourceManager.GetString("SerachTerms4bUnsined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   以下の値以下に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachTermsBelowthefollowingvalue {
            get {
                return ResourceManager.GetString("SerachTermsBelowthefollowingvalue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   0x[0-9A-Fの任意の16進数文字]に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachTermsDu16Contains {
            get {
                return ResourceManager.GetString("SerachTermsDu16Contains", resourceCulture);
            }
        }
        
        /// <summary>
        ///   以下の値以上に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachTermsExceedsthefollowingvalue {
            get {
                return ResourceManager.GetString("SerachTermsExceedsthefollowingvalue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   合致に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachTermsMatch {
            get {
                return ResourceManager.GetString("SerachTermsMatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   非合致に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachTermsMismatch {
            get {
                return ResourceManager.GetString("SerachTermsMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   0～100000000に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SerachTermsUd16Contains {
            get {
                return ResourceManager.GetString("SerachTermsUd16Contains", resourceCulture);
            }
        }
        
        /// <summary>
        ///   アドレス揃え編集に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string SlaveAdaptation {
            get {
                return ResourceManager.GetString("SlaveAdaptation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   データｻｲｽﾞに類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string StackSize {
            get {
                return ResourceManager.GetString("StackSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   トレース開始に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string StartTrace {
            get {
                return ResourceManager.GetString("StartTrace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   表示開始行Noに類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string StartViewRow {
            get {
                return ResourceManager.GetString("StartViewRow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   トレースデータが0件です。に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string TraceData {
            get {
                return ResourceManager.GetString("TraceData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   表示件数に類似したローカライズされた文字列を検索します。
        /// </summary>
        public static string ViewRowCount {
            get {
                return ResourceManager.GetString("ViewRowCount", resourceCulture);
            }
        }
    }
}
