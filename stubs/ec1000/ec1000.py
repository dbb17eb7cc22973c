#!/usr/bin/python3
"""Stand-in for the EC1000 controller, a device that is not here.

It takes a folder as the controller's disk (Disk, Disk/LEC, Disk/LEC/Config, Windows) and serves,
on one address: FTP over that folder (pyftpdlib), a telnet shell that carries out what the loader
sends, and once a second UDP announcements of data type 1 (name, versions, address, port) and 7
(state) to the address and port that the discovery client listens on. Runs until stopped.

    /usr/bin/python3 ec1000.py <folder> [--address 127.0.0.1] [--user admin --password admin]
"""
import argparse
import logging
import os
import socket
import socketserver
import threading
import time
import warnings
from xml.sax.saxutils import escape

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

IAC, SB, SE = 255, 250, 240


class Controller:
    def __init__(self, args):
        self.args = args
        self.root = os.path.abspath(args.disk)
        for sub in ('Disk/LEC/Config', 'Windows'):
            os.makedirs(os.path.join(self.root, sub), exist_ok=True)
        # What Platinfo.exe sets and prints
        self.static_ip = args.address
        self.static_mask = '255.255.0.0'
        self.mode = 'auto'

    def server_present(self):
        return os.path.exists(os.path.join(self.root, 'Disk', 'LEC', 'LocalMgr.exe'))

    def announcements(self):
        a = self.args
        name = escape(a.name, {'"': '&quot;'})
        state = 'running' if self.server_present() else 'stopped'
        return [
            '<LEC name="%s" type="1"><AVer>%s</AVer><FPGAFirmVer>%s</FPGAFirmVer><IP>%s</IP>'
            '<Port>%d</Port></LEC>' % (name, escape(a.aver), escape(a.fpga), a.address, a.port),
            '<LEC name="%s" type="7"><ServerState>%s</ServerState></LEC>' % (name, state),
        ]


class TelnetShell(socketserver.BaseRequestHandler):
    """A command shell: CD, ren, start, exit and Platinfo.exe."""

    def setup(self):
        self.ctl = self.server.controller
        self.cwd = self.ctl.root
        self.pending = b''

    def send(self, text):
        self.request.sendall(text.replace('\n', '\r\n').encode('ascii', 'replace'))

    def read_line(self):
        while b'\n' not in self.pending:
            data = self.request.recv(4096)
            if not data:
                return None
            self.pending += data
        line, self.pending = self.pending.split(b'\n', 1)
        return strip_telnet(line).decode('ascii', 'replace').strip('\r ')

    def handle(self):
        # Offer to echo and to suppress go-ahead, as a telnet server does; the answers are ignored.
        self.request.sendall(bytes([IAC, 251, 1, IAC, 251, 3]))
        self.send('EC1000 telnet shell\n')
        if not self.login():
            return
        while True:
            self.send(self.prompt())
            line = self.read_line()
            if line is None or not self.run(line):
                return

    def login(self):
        while True:
            self.send('login: ')
            user = self.read_line()
            self.send('Password: ')
            password = self.read_line()
            if user is None or password is None:
                return False
            if user == self.ctl.args.user and password == self.ctl.args.password:
                return True
            self.send('Login incorrect\n')

    def prompt(self):
        path = os.path.relpath(self.cwd, self.ctl.root)
        return '\\' + ('' if path == '.' else path.replace('/', '\\')) + '> '

    def run(self, line):
        """Carries out one command; False ends the session."""
        words = line.split()
        if not words:
            return True
        cmd = words[0].lower()
        if cmd == 'exit':
            return False
        if cmd == 'start':
            return self.run(' '.join(words[1:]))
        if cmd == 'cd':
            path = os.path.normpath(os.path.join(self.cwd, ' '.join(words[1:]).replace('\\', '/')))
            if os.path.commonpath([path, self.ctl.root]) == self.ctl.root and os.path.isdir(path):
                self.cwd = path
            else:
                self.send('The system cannot find the path specified.\n')
        elif cmd == 'ren' and len(words) == 3:
            try:
                os.rename(os.path.join(self.cwd, words[1]), os.path.join(self.cwd, words[2]))
            except OSError as e:
                self.send('ren: %s\n' % e.strerror)
        elif cmd == 'platinfo.exe':
            self.platinfo(words[1:])
        else:
            self.send("'%s' is not recognized as a command.\n" % words[0])
        return True

    def platinfo(self, options):
        ctl = self.ctl
        if not options:
            self.send('Static IP: %s, Mask: %s, Mode: %s\n' % (ctl.static_ip, ctl.static_mask, ctl.mode))
        elif options[0] == '-i' and len(options) > 1:
            ctl.static_ip = options[1]
        elif options[0] == '-n' and len(options) > 1:
            ctl.static_mask = options[1]
        elif options[0] == '-s':
            ctl.mode = 'static'
        elif options[0] == '-a':
            ctl.mode = 'auto'
        elif options[0] == '-r':
            self.send('Restarting.\n')
        else:
            self.send('Platinfo.exe: unknown option %s\n' % options[0])


def strip_telnet(data):
    """Leaves out the telnet commands (IAC ...) that the client sends."""
    out, i = bytearray(), 0
    while i < len(data):
        if data[i] != IAC:
            out.append(data[i])
            i += 1
        elif i + 1 < len(data) and data[i + 1] == SB:
            end = data.find(bytes([IAC, SE]), i)
            i = len(data) if end < 0 else end + 2
        else:
            i += 3 if i + 1 < len(data) and 251 <= data[i + 1] <= 254 else 2
    return bytes(out)


def announce(ctl):
    target = (ctl.args.broadcast_address, ctl.args.broadcast_port)
    sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    sock.bind((ctl.args.address, 0))
    while True:
        for message in ctl.announcements():
            try:
                sock.sendto(message.encode('utf-8'), target)
            except OSError:
                pass
        time.sleep(1)


def main():
    parser = argparse.ArgumentParser(description='Stand-in for the EC1000 controller.')
    parser.add_argument('disk', help="folder that is the controller's disk")
    parser.add_argument('--address', default='127.0.0.1')
    parser.add_argument('--name', default='EC1000')
    parser.add_argument('--aver', default='1.0.0', help='server version')
    parser.add_argument('--fpga', default='1.0', help='FPGA firmware version')
    parser.add_argument('--port', type=int, default=5000, help='server port that it announces')
    parser.add_argument('--user', default='admin')
    parser.add_argument('--password', default='admin')
    parser.add_argument('--broadcast-address', default='127.0.0.1')
    parser.add_argument('--broadcast-port', type=int, default=11000)
    args = parser.parse_args()
    logging.basicConfig(level=logging.WARNING)
    warnings.simplefilter('ignore', RuntimeWarning)  # write access for anonymous is meant
    ctl = Controller(args)

    authorizer = DummyAuthorizer()
    authorizer.add_user(args.user, args.password, ctl.root, perm='elradfmwMT')
    authorizer.add_anonymous(ctl.root, perm='elradfmwMT')
    handler = FTPHandler
    handler.authorizer = authorizer
    ftp = FTPServer((args.address, 21), handler)

    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    telnet = socketserver.ThreadingTCPServer((args.address, 23), TelnetShell)
    telnet.controller = ctl
    threading.Thread(target=telnet.serve_forever, daemon=True).start()
    threading.Thread(target=announce, args=(ctl,), daemon=True).start()
    print('EC1000 stand-in %s on %s: FTP 21, telnet 23, announcing to %s:%d'
          % (args.name, args.address, args.broadcast_address, args.broadcast_port), flush=True)
    try:
        ftp.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == '__main__':
    main()
