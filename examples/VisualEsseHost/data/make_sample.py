#!/usr/bin/env python3
"""Writes the sample data file that stubs/EsseDataService serves: a few analytic fields on a
2.5-degree global grid, every 6 hours over two days, as CDL handed to ncgen (netcdf-bin).

    python3 make_sample.py <out dir>    ->  <out dir>/sample25g.nc (data source "sample25g")
"""
import math, os, subprocess, sys, tempfile

TIMES = list(range(0, 48, 6))            # hours since 2008-01-01 00:00:00
LEVELS = [850, 500]                       # hPa
LATS = [-90 + 2.5 * j for j in range(73)]
LONS = [-180 + 2.5 * i for i in range(144)]


def field(f, levels):
    """Values in (time, [level,] lat, lon) order, one decimal each."""
    out = []
    for t in TIMES:
        w = 2 * math.pi * t / 24            # the waves travel east once a day
        for p in (levels or [None]):
            for la in LATS:
                phi = math.radians(la)
                out.extend('%.1f' % f(p, phi, math.radians(lo), w) for lo in LONS)
    return ', '.join(out)


def air(p, phi, lam, w):
    return 288 - 50 * math.sin(phi) ** 2 - (10 if p == 850 else 35) + 6 * math.cos(2 * lam - w) * math.cos(phi)


def uwnd(p, phi, lam, w):
    return (15 if p == 850 else 30) * math.cos(2 * phi) * math.cos(phi) + 5 * math.sin(3 * lam - w) * math.cos(phi)


def vwnd(p, phi, lam, w):
    return 8 * math.cos(3 * lam - w) * math.cos(phi) * math.sin(2 * phi)


def slp(p, phi, lam, w):
    return 1013 + 15 * math.cos(3 * lam - w) * math.sin(2 * phi)


def cdl():
    var = lambda name, dims, long_name, units, lo, hi: (
        '  float %s(%s) ;\n    %s:long_name = "%s" ;\n    %s:units = "%s" ;\n    %s:valid_range = %.1ff, %.1ff ;\n'
        % (name, dims, name, long_name, name, units, name, lo, hi))
    level = 'time, pressure_level, lat, lon'
    return ''.join([
        'netcdf sample25g {\ndimensions:\n  time = UNLIMITED ;\n  pressure_level = %d ;\n  lat = %d ;\n  lon = %d ;\n'
        % (len(LEVELS), len(LATS), len(LONS)),
        'variables:\n  double time(time) ;\n    time:units = "hours since 2008-01-01 00:00:00" ;\n',
        '  float pressure_level(pressure_level) ;\n    pressure_level:long_name = "Pressure level" ;\n    pressure_level:units = "hPa" ;\n',
        '  float lat(lat) ;\n    lat:units = "degrees_north" ;\n',
        '  float lon(lon) ;\n    lon:units = "degrees_east" ;\n',
        var('air', level, 'Air temperature', 'K', 200, 300),
        var('uwnd', level, 'Zonal wind', 'm/s', -40, 40),
        var('vwnd', level, 'Meridional wind', 'm/s', -40, 40),
        var('slp', 'time, lat, lon', 'Sea level pressure', 'hPa', 990, 1030),
        '\n:title = "Sample 2.5 degree global fields" ;\n',
        'data:\n time = %s ;\n pressure_level = %s ;\n lat = %s ;\n lon = %s ;\n'
        % tuple(', '.join('%g' % v for v in a) for a in (TIMES, LEVELS, LATS, LONS)),
        ' air = %s ;\n uwnd = %s ;\n vwnd = %s ;\n slp = %s ;\n}\n'
        % (field(air, LEVELS), field(uwnd, LEVELS), field(vwnd, LEVELS), field(slp, None)),
    ])


if __name__ == '__main__':
    out = os.path.join(sys.argv[1] if len(sys.argv) > 1 else '.', 'sample25g.nc')
    os.makedirs(os.path.dirname(out), exist_ok=True)
    with tempfile.NamedTemporaryFile('w', suffix='.cdl', delete=False) as f:
        f.write(cdl())
    try:
        subprocess.run(['ncgen', '-o', out, f.name], check=True)
    finally:
        os.unlink(f.name)
    print(out)
