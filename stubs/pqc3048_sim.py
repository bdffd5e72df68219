#!/usr/bin/env python3
"""Stand-in for the PQC-3048 instrument, a device that is not rebuilt here: it serves the
instrument's side of the serial protocol on a pseudo-terminal, so the program runs without one.

Usage: python3 stubs/pqc3048_sim.py PORT_LINK [STATE_FILE]
PORT_LINK becomes a symbolic link to the pseudo-terminal; STATE_FILE, when given, holds the
power-on settings (read at start, written by SAVE_DEFAULTS). Serves until killed."""
import json
import math
import os
import pty
import struct
import sys
import tty

FACTORY_SETTINGS = {"clock": 3072000, "vdd": "1.8", "rate": 64}
IDENTITY = {0x04: "PQC-3048", 0x02: "1.0.0", 0x06: "SIM0001", 0x08: "2026-01-01"}
NAMES = {0x02: "GET_SYSTEM_FW_VERSION", 0x04: "GET_CHASSIS_MODEL_NUMBER", 0x06: "GET_CHASSIS_ESN",
         0x08: "GET_MFG_DATE", 0x0B: "SET_CLOCK_FREQUENCY", 0x0C: "GET_CLOCK_FREQUENCY",
         0x17: "SET_VDD_LEVEL", 0x18: "GET_VDD_LEVEL", 0x21: "RESTORE_FACTORY_DEFAULTS",
         0x22: "SET_INSTRUMENT_MODE", 0x24: "GET_CAPTURE_DATA", 0x26: "SAVE_DEFAULTS",
         0x2A: "RESET_DSP", 0x2B: "SET_PDM_DECIMATION_RATE", 0x2C: "GET_PDM_DECIMATION_RATE"}
CAPTURE_BYTES = 4096
MSG_EVENT_CAPTURE_DONE = 0x23
MSG_CAPTURE_DATA = 0x25


def read_exactly(fd, count):
    data = b""
    while len(data) < count:
        data += os.read(fd, count - len(data))
    return data


def read_frame(fd):
    """Returns (message number, payload) of the next '#', symbol, length digit, payload, ':'."""
    while read_exactly(fd, 1) != b"#":
        pass
    symbol, length = read_exactly(fd, 2)
    payload = read_exactly(fd, length - ord("0"))
    read_exactly(fd, 1)
    return symbol - ord("0"), payload


def capture(clock):
    """A 1 kHz sine at half scale through a first-order sigma-delta modulator, MSB first."""
    data, integrator, output, byte = bytearray(), 0.0, 1.0, 0
    for n in range(CAPTURE_BYTES * 8):
        integrator += 0.5 * math.sin(2 * math.pi * 1000 * n / clock) - output
        output = 1.0 if integrator >= 0 else -1.0
        byte = (byte << 1) | (output > 0)
        if n % 8 == 7:
            data.append(byte)
            byte = 0
    return bytes(data)


def binary_message(number, payload):
    return b"#" + bytes([number, len(payload)]) + payload + b":"


def main():
    link = sys.argv[1]
    state_file = sys.argv[2] if len(sys.argv) > 2 else None
    settings = dict(FACTORY_SETTINGS)
    if state_file and os.path.exists(state_file):
        with open(state_file) as f:
            settings.update(json.load(f))

    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    print("ready on", link, flush=True)

    captured, position = b"", 0
    while True:
        number, payload = read_frame(master)
        name = NAMES.get(number, "UNKNOWN_%d" % number)
        reply = b""
        if number in IDENTITY:
            reply = IDENTITY[number].encode() + b":"
        elif name == "SET_CLOCK_FREQUENCY":
            settings["clock"] = int(payload)
        elif name == "GET_CLOCK_FREQUENCY":
            reply = b"%d:" % settings["clock"]
        elif name == "SET_VDD_LEVEL":
            settings["vdd"] = payload.decode()
        elif name == "GET_VDD_LEVEL":
            reply = settings["vdd"].encode() + b":"
        elif name == "SET_PDM_DECIMATION_RATE":
            settings["rate"] = {b"1": 32, b"2": 64}[payload]
        elif name == "GET_PDM_DECIMATION_RATE":
            reply = b"%d:" % settings["rate"]
        elif name == "RESTORE_FACTORY_DEFAULTS":
            settings = dict(FACTORY_SETTINGS)
        elif name == "SAVE_DEFAULTS" and state_file:
            with open(state_file, "w") as f:
                json.dump(settings, f)
        elif name == "RESET_DSP":
            reply = b"TransactionDone:"
        elif name == "SET_INSTRUMENT_MODE" and payload == b"\x02":
            captured, position = capture(settings["clock"]), 0
            reply = binary_message(MSG_EVENT_CAPTURE_DONE, struct.pack("<II", len(captured), settings["clock"]))
        elif name == "GET_CAPTURE_DATA":
            reply = binary_message(MSG_CAPTURE_DATA, captured[position:position + payload[0]])
            position += payload[0]
        value = str(payload[0]) if name in ("SET_INSTRUMENT_MODE", "GET_CAPTURE_DATA") else payload.decode()
        print((name + " " + value).strip(), flush=True)
        os.write(master, reply)


if __name__ == "__main__":
    main()
