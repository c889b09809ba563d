#!/usr/bin/env python3
"""Writes the synthetic DMSP OLS sample F14200602210205.OIS.dods that the DMSP plug-in opens by
default: a DAP2 binary response (DDS, "Data:", XDR arrays) of one descending pass with 1465
samples per scan line. Variables are named as DMSPImage reads them. The build runs this script.
Usage: make_dmsp_sample.py <output path>"""
import math, struct, sys

N, S = 800, 1465
lat = [70.0 - 50.0 * i / (N - 1) for i in range(N)]
lon = [45.0 - 10.0 * i / (N - 1) for i in range(N)]
head = []
for i in range(N):
    a, b = max(i - 1, 0), min(i + 1, N - 1)
    dx = (lon[b] - lon[a]) * math.cos(math.radians(lat[i]))
    head.append(math.degrees(math.atan2(dx, lat[b] - lat[a])) % 360)
visible = bytearray(N * S)
thermal = bytearray(N * S)
for i in range(N):
    for j in range(S):
        cloud = math.sin(i / 23.0 + math.sin(j / 97.0)) * math.cos(j / 41.0 - i / 61.0)
        visible[i * S + j] = int(60 + 40 * j / S + 150 * max(cloud, 0.0))
        thermal[i * S + j] = int(220 - 80 * i / N - 120 * max(cloud, 0.0))
vectors = [("latitude", lat), ("longitude", lon), ("altitude", [850.0] * N),
           ("heading", head), ("scanner_offset", [0.0] * N)]
dds = "Dataset {\n"
dds += "".join("    Byte %s[scan = %d][sample = %d];\n" % (n, N, S) for n in ("visible", "thermal"))
dds += "".join("    Float32 %s[scan = %d];\n" % (n, N) for n, _ in vectors)
dds += "} F14200602210205.OIS;\nData:\n"
with open(sys.argv[1], "wb") as f:
    f.write(dds.encode("ascii"))
    for image in (visible, thermal):
        f.write(struct.pack(">ii", N * S, N * S) + bytes(image) + b"\0" * (-len(image) % 4))
    for _, v in vectors:
        f.write(struct.pack(">ii%df" % N, N, N, *v))
