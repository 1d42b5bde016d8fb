#!/usr/bin/env python3
"""Stand-in for the UPS at the other end of the link (a device this machine doesn't have).

Listens on 127.0.0.1:PORT and answers the data center's three queries in that protocol's format:
  "Q1\\r" -> "(" + Q1 readings + "\\r"
  "F\\r"  -> "#" + F readings + "\\r"
  "I\\r"  -> "#" + I text + "\\r"
Bytes in front of a query (the RJ45 link's set-up bytes) are skipped. The readings come from the
command line (--q1, --f, --i) or from a file (--file) of lines "Q1: ...", "F: ...", "I: ...", which
is read again for every query, so a run can change them (status bits included) between polls.
RS232 reaches it through a socat pty (see README).
"""
import argparse
import socketserver

QUERIES = ((b"Q1", "Q1", "("), (b"F", "F", "#"), (b"I", "I", "#"))


def readings(args):
    values = {"Q1": args.q1, "F": args.f, "I": args.i}
    if args.file:
        with open(args.file, encoding="ascii") as f:
            for line in f:
                key, sep, text = line.rstrip("\r\n").partition(": ")
                if sep and key in values:
                    values[key] = text
    return values


class Handler(socketserver.BaseRequestHandler):
    def handle(self):
        pending = b""
        while True:
            data = self.request.recv(256)
            if not data:
                return
            pending += data
            while b"\r" in pending:
                line, pending = pending.split(b"\r", 1)
                for query, key, head in QUERIES:
                    if line.endswith(query):
                        text = readings(self.server.args)[key]
                        if text is not None:
                            self.request.sendall((head + text + "\r").encode("ascii"))
                        break


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--file", help="readings file, read again for every query")
    parser.add_argument("--q1", help="Q1 readings, e.g. '228.0 140.0 229.0 018 50.0 2.25 35.0 00001000'")
    parser.add_argument("--f", help="F readings, e.g. '230.0 005 12.00 50.0'")
    parser.add_argument("--i", help="I text, e.g. company, model and version")
    args = parser.parse_args()
    server = Server(("127.0.0.1", args.port), Handler)
    server.args = args
    server.serve_forever()


if __name__ == "__main__":
    main()
