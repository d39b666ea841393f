#!/usr/bin/env python3
"""Stand-in for an AE-LINK bus device (a plain slave), so the library can be run and tested here.

It serves the addresses given at its start: a request [length, address, command, arguments..., sum]
for one of them is answered with [length, address, 0, arguments..., sum] (status 0, the arguments
echoed as data); command 4 is answered with the device's name in ASCII. Other addresses get no answer.

  aelink_device.py udp PORT ADDRESS...       UDP on 127.0.0.1 in IPAdpter's frame (PORT 0: any free port)
  aelink_device.py COMn MODE ADDRESS...      a pseudo terminal, linked as COMn in the working folder,
                                             in MODE: aelink, ce, loopback or pi (see take)

It prints one line once it is ready (the UDP port or the link) and runs until it is stopped.
"""
import os
import select
import signal
import socket
import sys
import tty

NAME = b"AELINK-DEVICE"


def answer(packet, addresses):
    """The answer packet [length, address, 0, data..., sum] to a request, or None."""
    if len(packet) < 4 or packet[0] != len(packet) or sum(packet[:-1]) & 0xFF != packet[-1]:
        return None
    if packet[1] not in addresses:
        return None
    data = NAME if packet[2] == 4 else packet[3:-1]
    ans = bytes([len(data) + 4, packet[1], 0]) + data
    return ans + bytes([sum(ans) & 0xFF])


def serve_udp(port, addresses):
    # Request: 'E','2','A','C', sequence number in bytes 14-15, packet from byte 16.
    # Answer: the request's 16-byte header with the result (0: success) in bytes 8-9, then the packet.
    udp = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    udp.bind(("127.0.0.1", port))
    print(udp.getsockname()[1], flush=True)
    while True:
        frame, peer = udp.recvfrom(2048)
        if len(frame) < 17 or frame[:4] != b"E2AC":
            continue
        ans = answer(frame[16:16 + frame[16]], addresses)
        if ans is not None:
            udp.sendto(frame[:8] + bytes(2) + frame[10:16] + ans, peer)


def pi_controller(line, regs, addresses):
    """The PI controller's text protocol: X(n) are sent to the device as a packet, its answer is kept
    in Y(0...), Y(0) being its length (0 when there is none)."""
    f = line.split(",")
    if f[1:] == ["RESET"]:
        regs.clear()
    elif f[1] == "WR" and f[2].startswith("X("):
        regs[f[2]] = int(f[3])
    elif f[1] == "SEND_B":
        packet = bytes([int(f[4]) + 2] + [regs.get("X(%d)" % n, 0) for n in range(int(f[4]))])
        ans = answer(packet + bytes([sum(packet) & 0xFF]), addresses) or b""
        for k in [k for k in regs if k.startswith("Y(")]:
            del regs[k]
        regs.update(("Y(%d)" % n, b) for n, b in enumerate(ans))
    elif f[1] == "RD" and f[2].startswith("Y("):
        return "%s,ANS,%d\r" % (f[0], regs.get(f[2], 0))
    else:
        return "%s,ERR\r" % f[0]
    return "%s,OK\r" % f[0]


def take(buf, mode, addresses, regs):
    """Takes one whole request off the front of buf; gives the bytes to write back, or None when the
    request is not complete yet."""
    if mode == "pi":
        # lines ended by \r
        if b"\r" not in buf:
            return None
        end = buf.index(b"\r")
        line = bytes(buf[:end]).decode("ascii", "replace")
        del buf[:end + 1]
        try:
            return pi_controller(line, regs, addresses).encode("ascii")
        except (ValueError, IndexError):
            return (line.split(",")[0] + ",ERR\r").encode("ascii")
    if mode == "ce":
        # [0x02, length, address, command, arguments..., sum]: length and sum leave out the 0x02
        if buf[0] != 2:
            del buf[0]
            return b""
        if len(buf) < 2 or len(buf) < buf[1] + 1:
            return None
        ans = answer(bytes(buf[1:buf[1] + 1]), addresses)
        del buf[:buf[1] + 1]
        return b"\2" + ans if ans else b""
    if len(buf) < buf[0]:
        return None
    packet = bytes(buf[:buf[0]])
    del buf[:max(buf[0], 1)]
    # loopback: the line echoes the request before the device answers
    return (packet if mode == "loopback" else b"") + (answer(packet, addresses) or b"")


def serve_pty(link, mode, addresses):
    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.islink(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    try:
        print(link, flush=True)
        buf, regs = bytearray(), {}
        while True:
            # a request left unfinished for 200 ms is dropped
            if not select.select([master], [], [], 0.2)[0]:
                buf.clear()
                continue
            buf += os.read(master, 1024)
            while buf:
                out = take(buf, mode, addresses, regs)
                if out is None:
                    break
                os.write(master, out)
    finally:
        os.remove(link)


def main(args):
    if len(args) < 3 or args[0] != "udp" and args[1] not in ("aelink", "ce", "loopback", "pi"):
        sys.exit(__doc__)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    if args[0] == "udp":
        serve_udp(int(args[1]), {int(a, 0) for a in args[2:]})
    else:
        serve_pty(args[0], args[1], {int(a, 0) for a in args[2:]})


if __name__ == "__main__":
    try:
        main(sys.argv[1:])
    except KeyboardInterrupt:
        pass
