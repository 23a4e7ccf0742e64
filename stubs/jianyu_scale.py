#!/usr/bin/env python3
"""Stand-in for a JianYu scale on a serial line: a pseudo-terminal whose path (the port name) is
printed first; a number on stdin puts that weight (kg) on the platform, any other line is sent to
the port as a garbled frame; a frame is sent every 200 ms; "Z" zeroes, "T" tares or clears the tare."""
import os
import pty
import select
import time
import tty

master, slave = pty.openpty()
tty.setraw(slave)
print(os.ttyname(slave), flush=True)
os.close(slave)  # the line is up only while a program has the port open
poller = select.poll()
poller.register(master, select.POLLIN)
gross = zero = tare = 0.0
previous = None
buffers = {0: b'', master: b''}
next_frame = time.monotonic()


def port_open():
    return not any(event & select.POLLHUP for _, event in poller.poll(0))


def send(data):
    if port_open():  # else the frame is lost, as on a real line
        os.write(master, data)


while True:
    listening = list(buffers) if port_open() else [0]
    ready, _, _ = select.select(listening, [], [], max(0, next_frame - time.monotonic()))
    for fd in ready:
        try:
            data = os.read(fd, 1024)
        except OSError:  # the port was closed
            continue
        if fd == 0 and not data:
            raise SystemExit
        *lines, buffers[fd] = (buffers[fd] + data).split(b'\n')
        for line in (line.strip() for line in lines):
            if fd == master:
                if line == b'Z':
                    zero = gross
                elif line == b'T':
                    tare = 0.0 if tare else gross - zero
            elif line:
                try:
                    gross = float(line)
                except ValueError:
                    send(line + b'\r\n')
    if time.monotonic() >= next_frame:
        stable = b'ST' if gross == previous else b'US'
        send(b'%s,%s,%8.3f,kg\r\n' % (stable, b'NT' if tare else b'GS', gross - zero - tare))
        previous = gross
        next_frame += 0.2
