#!/usr/bin/env python3
"""Stand-in for the PIO-9216 instrument, run in the program's working directory.

Application mode: a pty linked as ./COM7 is its serial port, listed in Win32_PnPEntity.txt for the
WMI stand-in. Commands and replies end in ':'; "#10:" leaves for bootloader mode.
Bootloader mode (--bootloader, or about 2 s after "#10:"): the USB HID bootloader (VID 0x04D8,
PID 0x003C), reached as the HID library stand-in reaches it, over loopback TCP, port 47800 unless
HID_STANDIN_PORT names another, in 64-byte reports. Frames run from SOH to EOT, DLE makes the next
byte literal, and a CRC-16 ends each. The programmed images are written to received-system.hex and
received-dsp.hex.
"""
import argparse
import os
import socket
import threading
import time
import tty

SOH, EOT, DLE = 0x01, 0x04, 0x10
READ_BOOT_INFO, ERASE_FLASH, PROGRAM_FLASH, ERASE_DSP_FLASH, PROGRAM_DSP_FLASH = 1, 2, 3, 6, 7
MEMORY_OF = {ERASE_FLASH: 'system', PROGRAM_FLASH: 'system',
             ERASE_DSP_FLASH: 'dsp', PROGRAM_DSP_FLASH: 'dsp'}
REPORT_LENGTH = 64
TABLE = 'Win32_PnPEntity.txt'

memory = {'system': [], 'dsp': []}
memory_lock = threading.Lock()


def crc16(data):
    """CRC-16, polynomial 0x1021, starting at 0."""
    crc = 0
    for byte in data:
        crc ^= byte << 8
        for _ in range(8):
            crc = ((crc << 1) ^ 0x1021 if crc & 0x8000 else crc << 1) & 0xFFFF
    return crc


def edit_table(change):
    lines = open(TABLE).read().splitlines() if os.path.exists(TABLE) else []
    with open(TABLE, 'w') as table:
        table.write(''.join(line + '\n' for line in change(lines)))


def application_mode(args):
    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(args.port):
        os.remove(args.port)
    os.symlink(os.ttyname(slave), args.port)
    entry = 'Caption=EVDAVIO %s (%s)\tConfigManagerErrorCode=0' % (args.model, args.port)
    edit_table(lambda lines: [line for line in lines if line != entry] + [entry])
    print('application mode on %s' % args.port, flush=True)

    replies = {'#40': 'MODEL=' + args.model, '#60': 'SERIAL=' + args.serial, '#20': 'SWVER=' + args.swver}
    received = b''
    while True:
        received += os.read(master, 256)
        while b':' in received:
            command, received = received.split(b':', 1)
            command = command.decode(errors='replace')
            if command == '#10':
                os.remove(args.port)
                edit_table(lambda lines: [line for line in lines if line != entry])
                os.close(master)
                os.close(slave)
                time.sleep(2)
                return
            if command in replies and not args.silent:
                os.write(master, (replies[command] + ':').encode())


def bootloader_mode(args):
    server = socket.socket()
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind(('127.0.0.1', int(os.environ.get('HID_STANDIN_PORT', 47800))))
    server.listen()
    print('bootloader mode', flush=True)
    while True:
        connection, _ = server.accept()
        threading.Thread(target=serve, args=(connection, args), daemon=True).start()


def receive(connection, length):
    data = b''
    while len(data) < length:
        try:
            chunk = connection.recv(length - len(data))
        except ConnectionResetError:
            chunk = b''
        if not chunk:
            return None
        data += chunk
    return data


def serve(connection, args):
    """One connection: the vid/pid handshake, then frames rebuilt from the reports."""
    found = receive(connection, 4) == bytes([0x04, 0xD8, 0x00, 0x3C])
    connection.sendall(bytes([found]))
    frame, in_frame, escaped = bytearray(), False, False
    while found:
        report = receive(connection, REPORT_LENGTH)
        if report is None:
            break
        for byte in report:
            if escaped:
                escaped = False
                if in_frame:
                    frame.append(byte)
            elif byte == DLE:
                escaped = True
            elif byte == SOH:
                frame, in_frame = bytearray(), True
            elif byte == EOT and in_frame:
                in_frame = False
                reply = handle(bytes(frame), args)
                if reply is not None:
                    connection.sendall(framed(reply))
            elif in_frame:
                frame.append(byte)
    connection.close()


def handle(frame, args):
    """The reply to one frame, or None for no reply."""
    if len(frame) < 3 or crc16(frame[:-2]) != frame[-2] | frame[-1] << 8:
        return None
    command, data = frame[0], frame[1:-2]
    if command == READ_BOOT_INFO:
        return bytes([command] + [int(part) for part in args.version.split('.')])
    if command not in MEMORY_OF:
        return None
    name = MEMORY_OF[command]
    with memory_lock:
        if command in (ERASE_FLASH, ERASE_DSP_FLASH):
            memory[name] = []
            print('erased %s' % name, flush=True)
            return bytes([command])
        records = []
        while data:
            record, data = data[:data[0] + 5], data[data[0] + 5:]
            if len(record) != record[0] + 5 or sum(record) & 0xFF:
                return None
            records.append(record)
        memory[name] += records
        if any(record[3] == 1 for record in records):
            with open('received-%s.hex' % name, 'w') as image:
                image.write(''.join(':' + record.hex().upper() + '\n' for record in memory[name]))
            print('received-%s.hex: %d records' % (name, len(memory[name])), flush=True)
    return bytes([command])


def framed(payload):
    """SOH, the payload and its CRC (low byte first) escaped with DLE, EOT; padded to a report."""
    crc = crc16(payload)
    frame = bytearray([SOH])
    for byte in payload + bytes([crc & 0xFF, crc >> 8]):
        if byte in (SOH, EOT, DLE):
            frame.append(DLE)
        frame.append(byte)
    frame.append(EOT)
    return bytes(frame.ljust(REPORT_LENGTH, b'\0'))


def main():
    parser = argparse.ArgumentParser(description='Stand-in for the PIO-9216 instrument.')
    parser.add_argument('--model', default='PIO-9216')
    parser.add_argument('--serial', default='0001')
    parser.add_argument('--swver', default='1.06')
    parser.add_argument('--port', default='COM7')
    parser.add_argument('--silent', action='store_true', help='answer no command in application mode')
    parser.add_argument('--bootloader', action='store_true', help='start in bootloader mode')
    parser.add_argument('--version', default='1.2', help='bootloader version, major.minor')
    args = parser.parse_args()
    if not args.bootloader:
        application_mode(args)
    bootloader_mode(args)


if __name__ == '__main__':
    main()
