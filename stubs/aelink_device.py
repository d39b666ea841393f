#!/usr/bin/env python3
"""Stand-in for an AE-LINK bus device (a plain slave), so the library can be run and tested here.

It serves the addresses given at its start: a request [length, address, command, arguments..., sum]
for one of them is answered with [length, address, 0, arguments..., sum] (status 0, the arguments
echoed as data); command 4 is answered with the device's name in ASCII. Other addresses get no answer.

  aelink_device.py udp PORT ADDRESS...    UDP on 127.0.0.1 in IPAdpter's frame (PORT 0: any free port)

It prints one line once it is ready (the UDP port) and runs until it is stopped.
"""
import socket
import sys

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


def main(args):
    if len(args) < 3 or args[0] != "udp":
        sys.exit(__doc__)
    addresses = {int(a, 0) for a in args[2:]}
    serve_udp(int(args[1]), addresses)


if __name__ == "__main__":
    try:
        main(sys.argv[1:])
    except KeyboardInterrupt:
        pass
