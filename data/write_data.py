#!/usr/bin/env python3
"""Writes the game's data files from their readable source (run by hand: python3 data/write_data.py).

  source/schema.json        binary layout of every record, in the order the game's DeSerialize
                            methods read it, and the top-level table order of StaticData
  source/static.json        the static data: one list of records per table (a missing field is
                            0, "" or an empty list)
  source/language_XX.json   the texts of language XX: {key: text}

Writes next to this script:
  staticdata.bytes          the static data file (LoadingManager.LoadStaticData -> Game.LoadStaticData)
  language_XX.bytes         one language file per source (Bootstrap.Languages -> Game.LoadLanguage)
  fat.txt                   the file table the LoadingManager reads first (static data file + CRC32)
"""
import glob
import json
import os
import struct
import sys
import zlib

HERE = os.path.dirname(os.path.abspath(__file__))
SOURCE = os.path.join(HERE, "source")

PACK = {"u8": "<B", "i8": "<b", "bool8": "<B", "i16": "<h", "u16": "<H", "i32": "<i", "u32": "<I",
        "i64": "<q", "f32": "<f", "f64": "<d"}


def write_string(out, text):
    """BinaryWriter.Write(string): 7-bit encoded UTF-8 byte length, then the bytes."""
    data = ("" if text is None else str(text)).encode("utf-8")
    n = len(data)
    while n >= 0x80:
        out.append((n & 0x7F) | 0x80)
        n >>= 7
    out.append(n)
    out.extend(data)


class Writer:
    def __init__(self, schema):
        self.schema = schema
        self.records = schema["records"]
        self.enums = schema["enums"]

    def value(self, out, record, field, kind, value, where):
        if kind == "str":
            write_string(out, value)
            return
        if kind.startswith("list:"):
            self.table(out, kind[5:], value or [], where)
            return
        if value is None or value == "":
            value = 0
        enum = self.enums.get(record + "." + field)
        if enum is not None and isinstance(value, str):
            if value not in enum:
                raise ValueError("%s: %s is not one of %s" % (where, value, enum))
            value = enum.index(value)
        if kind == "bool8":
            value = 1 if value else 0
        elif kind in ("f32", "f64"):
            value = float(value)
        else:
            value = int(value)
        out.extend(struct.pack(PACK[kind], value))

    def record(self, out, name, data, where):
        fields = self.records[name]
        known = {f for f, _ in fields}
        unknown = set(data) - known
        if unknown:
            raise ValueError("%s: %s has no field(s) %s" % (where, name, sorted(unknown)))
        for field, kind in fields:
            self.value(out, name, field, kind, data.get(field), "%s.%s" % (where, field))

    def table(self, out, name, rows, where):
        if len(rows) > 0xFFFF:
            raise ValueError("%s: too many records" % where)
        out.extend(struct.pack("<H", len(rows)))
        for i, row in enumerate(rows):
            self.record(out, name, row, "%s[%d]" % (where, i))

    def static_data(self, source):
        out = bytearray()
        write_string(out, self.schema["magic"])
        out.extend(struct.pack("<i", self.schema["version"]))
        names = [n for n, _ in self.schema["tables"]]
        unknown = set(source) - set(names)
        if unknown:
            raise ValueError("static.json: unknown table(s) %s" % sorted(unknown))
        for name, kind in self.schema["tables"]:
            if kind.startswith("single:"):
                self.record(out, kind[7:], source.get(name, {}), name)
            else:
                self.table(out, kind, source.get(name, []), name)
        write_string(out, self.schema["end"])
        return bytes(out)


def language_file(code, texts):
    out = bytearray()
    write_string(out, "TEXT")
    write_string(out, code)
    out.extend(struct.pack("<i", len(texts)))
    for key in sorted(texts):
        write_string(out, key)
        write_string(out, texts[key])
    return bytes(out)


def load(path):
    with open(path, encoding="utf-8") as f:
        return json.load(f)


def main():
    schema = load(os.path.join(SOURCE, "schema.json"))
    static = Writer(schema).static_data(load(os.path.join(SOURCE, "static.json")))
    with open(os.path.join(HERE, "staticdata.bytes"), "wb") as f:
        f.write(static)

    languages = sorted(glob.glob(os.path.join(SOURCE, "language_*.json")))
    for path in languages:
        code = os.path.basename(path)[len("language_"):-len(".json")]
        with open(os.path.join(HERE, "language_%s.bytes" % code), "wb") as f:
            f.write(language_file(code, load(path)))

    with open(os.path.join(HERE, "fat.txt"), "w") as f:
        f.write("# File table of the data folder (written by write_data.py).\n")
        f.write("# static VERSION FILE CRC32 | bundle NAME LEVEL static|dynamic ASSET,ASSET...\n")
        f.write("static * staticdata.bytes %08x\n" % (zlib.crc32(static) & 0xFFFFFFFF))

    print("staticdata.bytes: %d bytes; languages: %s" % (len(static), ", ".join(os.path.basename(p) for p in languages)))


if __name__ == "__main__":
    try:
        main()
    except (ValueError, KeyError) as e:
        sys.exit("write_data: %s" % e)
