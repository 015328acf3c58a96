#!/usr/bin/env python3
"""Stand-in for the LED controller board, a device these machines lack.

    python3 stubs/led_controller.py tcp PORT   listens on 127.0.0.1:PORT (0 picks a free port)
    python3 stubs/led_controller.py serial     opens a pseudo-terminal in raw mode

The first line says where to send: "tcp 127.0.0.1:PORT" or "serial /dev/pts/N".
Each frame (20-byte head, data, 4-byte tail) is checked and answered with 24 bytes:
the frame's first 20 bytes, then a little-endian int32 status, 1 when it checks and 2 when not.
When the frames of one command add up to its total length, the data is printed:
a refresh (0xD9) as GB2312 text, a program (0xDA) as hex. Runs until it is stopped.
"""
import os
import select
import socket
import struct
import sys
import tty

HEAD = b"\x55\xaa"
TAIL = b"\x00\x00\x0d\x0a"
QUIET = 0.3  # seconds without bytes that end a frame shorter than its head says


def read_frame(recv):
    """One frame: as long as its head says, or what came before the line went quiet. None at the end."""
    data = recv(None)
    if not data:
        return None
    while len(data) < 20 or data[:2] != HEAD or len(data) < 24 + int.from_bytes(data[18:20], "little"):
        more = recv(QUIET)
        if not more:
            break
        data += more
    return data


def check(frame):
    return (len(frame) >= 24 and frame[:2] == HEAD and frame[-4:] == TAIL
            and int.from_bytes(frame[18:20], "little") == len(frame) - 24)


def serve(recv, send):
    """Answers the frames of one connection until it ends."""
    parts = {}
    while True:
        frame = read_frame(recv)
        if frame is None:
            return
        ok = check(frame)
        head = frame[:20].ljust(20, b"\x00")
        command, device = head[7], head[4]
        page, total = struct.unpack_from("<iI", head, 10)
        print("frame command=0x%02x device=%d page=%d total=%d %s"
              % (command, device, page, total, "ok" if ok else "bad"))
        send(head + struct.pack("<i", 1 if ok else 2))
        if not ok:
            continue
        if page == 0:
            parts[command] = b""
        parts[command] = parts.get(command, b"") + frame[20:-4]
        if len(parts[command]) == total:
            data = parts.pop(command)
            if command == 0xD9:
                print("refresh " + data.decode("gb2312", "replace"))
            else:
                print("program " + data.hex())


def fd_reader(fd):
    def recv(timeout):
        if not select.select([fd], [], [], timeout)[0]:
            return b""
        return os.read(fd, 4096)
    return recv


def main():
    sys.stdout.reconfigure(encoding="utf-8", line_buffering=True)
    if len(sys.argv) == 3 and sys.argv[1] == "tcp":
        server = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
        server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
        server.bind(("127.0.0.1", int(sys.argv[2])))
        server.listen(1)
        print("tcp 127.0.0.1:%d" % server.getsockname()[1])
        while True:
            conn, _ = server.accept()
            with conn:
                try:
                    serve(fd_reader(conn.fileno()), conn.sendall)
                except OSError:
                    pass
    elif len(sys.argv) == 2 and sys.argv[1] == "serial":
        master, slave = os.openpty()
        tty.setraw(slave)  # the slave stays open here, so the port can be opened and closed again
        print("serial " + os.ttyname(slave))
        serve(fd_reader(master), lambda data: os.write(master, data))
    else:
        sys.exit("usage: led_controller.py tcp PORT | serial")


if __name__ == "__main__":
    try:
        main()
    except KeyboardInterrupt:
        pass
