#!/usr/bin/env python3
"""Stand-in for the gauge hardware (receiver or transmitter firmware and the PIC bootloader).

It is not the device: it opens a pseudo-terminal, links its slave end to a serial port name
(default /dev/ttyS_COM5, which Mono's SerialPort.GetPortNames lists) and answers the text
commands and bootloader frames the tool sends, from its own state. Settings and the event log
are kept in the --state file, flash words written by the bootloader in the --flash file.

    python3 stubs/device_simulator.py --role receiver --port /dev/ttyS_COM5
"""
import argparse
import datetime
import json
import math
import os
import random
import select
import threading
import time
import tty

LOG_ENTRY_SIZE = 16
LOG_START = 0x10000
LOG_CAPACITY = 4096
FLASH_PAGE_WORDS = 512
FLASH_PROGRAM_LENGTH = 0x4000
ESC, SOF, EOF_ = 246, 247, 13


def defaults(role):
    state = {"toolname": "EMGRx" if role == "receiver" else "EMGTx",
             "serialnumber": "RX1001" if role == "receiver" else "TX2001",
             "manufacturedate": "2026-01-15", "programdate": "2026-01-20T09:00:00",
             "programmedby": "factory", "version": "1.4.2", "txid": 5, "logs": []}
    if role == "receiver":
        state.update({"modbusaddress": 1, "discriminator": 1})
    else:
        state.update({"ispressureturnon": 1, "minturnonpressure": 32768, "maxcurrent": 15725,
                      "power": 16384, "testmode": 0, "deltamode": 0, "deltapos": 1024,
                      "deltaneg": -1024, "deltarate": 150,
                      "schedule": [[300, 144], [1800, 65535]] + [[0, 0]] * 14})
    return state


def fletcher16(data):
    sum1 = sum2 = 0
    for b in data:
        sum1 = (sum1 + b) & 0xFF
        sum2 = (sum1 + sum2) & 0xFF
    return (sum2 << 8) | sum1


def frame(payload):
    """Appends the checksum, escapes the reserved bytes and adds the start and end markers."""
    ck = fletcher16(payload)
    out = [SOF]
    for b in list(payload) + [ck & 0xFF, ck >> 8]:
        out += [ESC, b ^ 32] if b in (ESC, SOF, EOF_) else [b]
    return bytes(out + [EOF_])


def ack(byte):
    """ACK (6) and NAK (21) go out as a bare byte between the markers, with no checksum."""
    return bytes([SOF, byte, EOF_])


def u32(v):
    return int(v) & 0xFFFFFFFF


class Device:
    def __init__(self, args):
        self.args = args
        self.role = args.role
        self.state = defaults(self.role)
        if args.state and os.path.exists(args.state):
            with open(args.state) as f:
                self.state.update(json.load(f))
        self.flash = {}
        if args.flash and os.path.exists(args.flash):
            with open(args.flash) as f:
                self.flash = {int(k, 16): int(v, 16) for k, v in json.load(f).items()}
        self.clock_offset = datetime.timedelta(0)
        self.lock = threading.Lock()
        self.streaming = False
        self.running = True
        self.boot_mode = False
        self.boot_last = 0.0
        self.adcgain, self.agc, self.shorted = 4, 1, 0
        self.acq_count, self.acq_index = 0, 0
        self.pressure = self.temperature = 0
        self.frame_no = 0
        self.log(0, (0x0001 << 16) | 0xB4)

    # ---- state, clock and event log ----
    def now(self):
        return datetime.datetime.now() + self.clock_offset

    def save(self):
        if self.args.state:
            with open(self.args.state, "w") as f:
                json.dump(self.state, f, indent=1)

    def log(self, event_id, payload):
        logs = self.state["logs"]
        if len(logs) < LOG_CAPACITY:
            logs.append([event_id, self.now().strftime("%Y-%m-%dT%H:%M:%S"), u32(payload)])
        self.save()

    def measure(self):
        """A slowly moving pressure near 50 bar and temperature near 25 C, in sensor counts."""
        t = time.time()
        bar = 50 + 5 * math.sin(t / 30.0)
        celsius = 25 + 2 * math.sin(t / 90.0)
        self.pressure = int((bar * 32768) / 200 + 16384)
        self.temperature = int((celsius + 50) / 0.05 + 24)

    # ---- command line ----
    def command(self, line):
        words = line.split()
        if not words:
            return ""
        name, rest = words[0].lower(), words[1:]
        arg = " ".join(rest)
        s = self.state
        if name in ("serialnumber", "programmedby", "programdate", "manufacturedate"):
            if rest:
                s[name] = arg
            return ""
        if name == "settime":
            t = datetime.datetime.strptime(rest[0], "%Y-%m-%dT%H:%M:%S")
            self.clock_offset = t - datetime.datetime.now()
            self.log(1, 0)
            return ""
        if name == "gettime":
            return "Time: " + self.now().strftime("%Y-%m-%dT%H:%M:%S")
        if name == "getmetadata":
            return "\r\n".join(["Tool Name: " + s["toolname"], "Serial Number: " + s["serialnumber"],
                                "Manufacturing Date: " + s["manufacturedate"],
                                "Programmed Date: " + s["programdate"],
                                "Programmed By: " + s["programmedby"], "Version: " + s["version"]])
        if name == "writeconfig":
            self.log(2, 0)
            return ""
        if name == "logparams":
            n = len(s["logs"])
            return "\r\n".join(["LogStartAddress: %d" % LOG_START,
                                "LogEndAddress: %d" % (LOG_START + n * LOG_ENTRY_SIZE),
                                "LogEntrySize: %d" % LOG_ENTRY_SIZE,
                                "LogEntriesRemaining: %d" % (LOG_CAPACITY - n)])
        if name == "readlog":
            i = int(rest[0])
            if i >= len(s["logs"]):
                return "Error: no entry %d" % i
            event_id, when, payload = s["logs"][i]
            return "%d: %d\t%s\t%08X" % (i, event_id, when, payload)
        if name == "resetlogs":
            s["logs"] = []
            self.save()
            return ""
        if name == "reset" and rest[:3] == ["10", "2", "562"]:
            self.streaming = False
            self.boot_mode = True
            self.boot_last = time.time()
            return ""
        if self.role == "receiver":
            return self.receiver_command(name, rest)
        return self.transmitter_command(name, rest)

    def setting(self, labels, name, rest):
        """A command with an argument sets the value; without one it reports it under its label."""
        key, label = labels[name]
        if rest:
            self.state[key] = int(float(rest[0]))
            return ""
        return "%s: %d" % (label, self.state[key])

    def receiver_command(self, name, rest):
        values = {"enabletxiddescriminator": ("discriminator", "TxIDDescriminator"),
                  "modbusaddress": ("modbusaddress", "ModbusAddress"), "settxid": ("txid", "TxID")}
        if name in values:
            return self.setting(values, name, rest)
        if name == "printrxopparams":
            self.streaming = rest[:1] == ["1"]
        elif name == "adcgain":
            self.adcgain = max(1, min(128, int(rest[0])))
        elif name == "adcincreasegain":
            self.adcgain = min(128, self.adcgain * 2)
        elif name == "adcdecreasegain":
            self.adcgain = max(1, self.adcgain // 2)
        elif name == "shortinput":
            self.shorted = int(rest[0])
        elif name == "agcenable":
            self.agc = int(rest[0])
        else:
            return "Unknown command: " + name
        return ""

    def transmitter_command(self, name, rest):
        s = self.state
        values = {"txid": ("txid", "TxID"), "ispressureturnon": ("ispressureturnon", "isPressureTurnOn"),
                  "minturnonpressure": ("minturnonpressure", "MinTurnOnPressure"),
                  "maxcurrent": ("maxcurrent", "Max Current[lsb]"), "power": ("power", "Max Power[lsb]")}
        if name in values:
            return self.setting(values, name, rest)
        if name == "txtestmode":
            if rest:
                s["testmode"] = int(rest[0])
                return ""
            return "Test Mode: " + ("true" if s["testmode"] else "false")
        if name == "acquisitionschedule":
            if rest:
                i, period, counts = (int(v) for v in rest[:3])
                s["schedule"][i] = [period, counts]
                return ""
            lines = ["Index\t\tPeriod[s]\t\tCounts"]
            lines += ["%d\t\t%d\t\t%d" % (i, p, c) for i, (p, c) in enumerate(s["schedule"])]
            return "\r\n".join(lines)
        if name == "acqcounters":
            return "%d\r\n%d" % (self.acq_count, self.acq_index)
        if name == "acquisitioncounterreset":
            self.acq_count = self.acq_index = 0
        elif name == "deltapressuremodeparams":
            return "\r\n".join(["isDeltaPressureModeEnabled: %d" % s["deltamode"],
                                "positiveDeltaPressureThreshold: %d" % s["deltapos"],
                                "negativeDeltaPressureThreshold: %d" % s["deltaneg"],
                                "deltapressureSampleRate 0.5Hz: %d" % s["deltarate"]])
        elif name == "deltapressuresamplerate":
            s["deltarate"] = int(rest[0])
        elif name == "deltapressurenegthresholds":
            s["deltapos"], s["deltaneg"] = int(rest[0]), int(rest[1])
        elif name == "isdeltapressuremode":
            s["deltamode"] = int(rest[0])
        elif name == "startpressure":
            self.measure()
            self.log(4, (self.pressure << 16) | self.temperature)
        elif name == "getpressure":
            return "Pressure[lsb]: %d\r\nTemperature[lsb]: %d" % (self.pressure, self.temperature)
        elif name == "wirelessgaugestart":
            self.log(8, 0)
        elif name == "wirelessgaugestop":
            self.log(7, 0)
        else:
            return "Unknown command: " + name
        return ""

    # ---- receiver operating-parameter dump ----
    def dump(self):
        """One printrxopparams dump: labels followed by one unsigned 32-bit number per line."""
        gain = self.adcgain
        agc_raw = 8192 if not self.agc else int(8192 * 8 / gain)
        amplitude = 0.0 if self.shorted else 0.02 * (agc_raw / 8192.0)
        noise = 0.002
        lines = ["ADCGain", str(gain)]

        def block(label, samples):
            lines.append(label)
            lines.extend(str(u32(v)) for v in samples)

        phase = random.random() * 2 * math.pi
        wave = [amplitude * math.sin(phase + i * math.pi / 5) + random.gauss(0, noise) for i in range(60)]
        counts = [max(-2 ** 31, min(2 ** 31 - 1, v * gain * 2 ** 32 / 5)) for v in wave]
        bits = [1 if (i // 10) % 2 else -1 for i in range(60)]
        lock = 0.9 if amplitude > 0.005 else 0.1
        power = min(1.0, amplitude * 40) * 65536
        block("Input Signal", counts)
        block("LockSignal", [lock * 65536] * 60)
        block("PowerSignal", [power] * 60)
        block("pllError", [random.gauss(0, 200) for _ in range(60)])
        block("pllAdjustment", [random.gauss(0, 50) for _ in range(60)])
        block("QarmFilterOutput", [random.gauss(0, 0.02) * 32768 for _ in range(60)])
        block("QarmMixerOutput", [c / 4096 for c in counts])
        block("IarmFilterOutput", [b * lock * 16384 for b in bits])
        block("IarmMixerOutput", [c / 4096 for c in counts])
        block("matchFilterOutput", [b * lock * 30000 for b in bits])
        block("differentiatorOutput", [random.gauss(0, 3000) for _ in range(60)])
        block("ML_TER_OutputError", [random.gauss(0, 100) for _ in range(60)])
        block("ML_TER_Error", [random.gauss(0, 100) for _ in range(60)])
        block("AGCgain", [agc_raw] * 60)
        block("AGCEnabled", [self.agc])
        block("EYE_DIAGRAM", [(1 if (i // 60) % 2 else -1) * lock * 30000 * math.sin(math.pi * (i % 60) / 59)
                              + random.gauss(0, 2000) for i in range(120)])
        symbol = random.choice((-1, 1))
        block("xConstellationPoints", [symbol * lock * 30000 + random.gauss(0, 2000)])
        block("yConstellationPoints", [random.gauss(0, 2000)])
        signal_error = 1500 if lock > 0.5 else 20000
        block("EVM", [signal_error])
        block("SignalRMS", [sum(c * c for c in counts) / 1e12])
        lines += ["FrameDetectionState", "FRAME_LOCKED" if lock > 0.5 else "SEARCHING"]
        self.frame_no += 1
        if self.frame_no % 4 == 0:
            self.measure()
            crc = (self.pressure ^ self.temperature ^ self.state["txid"]) & 0xFFFF
            crc_error = 0 if lock > 0.5 else 1
            temp8 = (self.temperature // 16) & 0xFF
            lines += ["New Packet", "Transmitter ID", str(self.state["txid"]),
                      "Pressure", str(self.pressure), "Temperature", str(temp8), "CRC", str(crc),
                      "Packet Lock Signal", str(int(lock * 65536)),
                      "Packet Signal Power", str(int(power)),
                      "CalcCRC", str(crc ^ (0x5A5A if crc_error else 0)), "CRC Error", str(crc_error),
                      "Signal Error", str(signal_error)]
            self.log(4, (self.pressure << 16) | (temp8 << 8) | ((self.state["txid"] & 0x7F) << 1) | crc_error)
        return "\n".join(lines) + "\n"

    # ---- bootloader ----
    def boot_frame(self, data):
        """Handles one un-escaped request [0, 0, cmd, payload..., checksum lo, hi]."""
        if len(data) < 5 or fletcher16(data[:-2]) != data[-2] | (data[-1] << 8):
            return ack(21)
        cmd, body = data[2], data[3:-2]
        if cmd == 3:
            return frame([0, 0, cmd, FLASH_PAGE_WORDS & 0xFF, FLASH_PAGE_WORDS >> 8])
        if cmd == 4:
            return frame([0, 0, cmd] + list(FLASH_PROGRAM_LENGTH.to_bytes(4, "little")))
        address = int.from_bytes(bytes(body[:4]), "little")
        if cmd == 16:
            for a in range(address, address + 2 * FLASH_PAGE_WORDS):
                self.flash.pop(a, None)
        elif cmd in (48, 49):
            words = body[4:]
            if address + len(words) // 2 > FLASH_PROGRAM_LENGTH:  # past the program space: refused
                return ack(21)
            for i in range(0, len(words) - 3, 4):
                word = int.from_bytes(bytes(words[i:i + 4]), "little")
                if word != 0xFFFFFFFF:
                    self.flash[address + i // 2] = word
        else:
            return ack(21)
        if self.args.flash:
            with open(self.args.flash, "w") as f:
                json.dump({"%06X" % a: "%08X" % w for a, w in sorted(self.flash.items())}, f, indent=0)
        return ack(6)

    # ---- port loop ----
    def write(self, fd, data, wait=1.0):
        """Writes under the lock; what the port cannot take within the wait is dropped."""
        deadline = time.time() + wait
        with self.lock:
            while data:
                try:
                    data = data[os.write(fd, data):]
                except BlockingIOError:
                    if time.time() > deadline:
                        return
                    select.select([], [fd], [], 0.05)

    def stream(self, fd):
        while self.running:
            time.sleep(0.25)
            if self.streaming and self.role == "receiver":
                self.write(fd, b"&&" + self.dump().encode() + b"\0", wait=0)

    def serve(self, fd):
        text, raw, in_frame = b"", [], False
        while True:
            ready, _, _ = select.select([fd], [], [], 0.5)
            if self.boot_mode and time.time() - self.boot_last > self.args.boot_timeout:
                self.boot_mode = False
                self.log(0, (0x0002 << 16) | 0xB4)
            if not ready:
                continue
            for b in os.read(fd, 4096):
                if self.boot_mode:
                    self.boot_last = time.time()
                    if b == SOF:
                        raw, in_frame = [], True
                    elif b == EOF_ and in_frame:
                        data, escaped = [], False
                        for c in raw:
                            if escaped:
                                data.append(c ^ 32)
                                escaped = False
                            elif c == ESC:
                                escaped = True
                            else:
                                data.append(c)
                        in_frame = False
                        self.write(fd, self.boot_frame(data))
                    elif in_frame:
                        raw.append(b)
                    continue
                if b != 13:
                    text += bytes([b])
                    continue
                line, text = text.decode("latin-1").replace("\n", "").strip(), b""
                try:
                    reply = self.command(line)
                except (ValueError, IndexError) as e:
                    reply = "Error: %s" % e
                if reply:
                    self.write(fd, (reply + "\r\n").encode())


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--role", choices=("receiver", "transmitter"), default="receiver")
    parser.add_argument("--port", default="/dev/ttyS_COM5")
    parser.add_argument("--state", help="JSON file that keeps settings and the event log")
    parser.add_argument("--flash", help="JSON file that receives the words the bootloader writes")
    parser.add_argument("--boot-timeout", type=float, default=10.0)
    args = parser.parse_args()
    master, slave = os.openpty()
    tty.setraw(slave)
    os.set_blocking(master, False)
    if os.path.lexists(args.port):
        os.remove(args.port)
    os.symlink(os.ttyname(slave), args.port)
    device = Device(args)
    print("%s simulator on %s (%s)" % (args.role, args.port, os.ttyname(slave)), flush=True)
    threading.Thread(target=device.stream, args=(master,), daemon=True).start()
    try:
        device.serve(master)
    except KeyboardInterrupt:
        pass
    finally:
        device.running = False
        os.remove(args.port)


if __name__ == "__main__":
    main()
