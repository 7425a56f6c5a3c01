#!/usr/bin/env python3
# Stand-in for the plug-in's download server: serves a folder of static files on http://127.0.0.1:8000.
# At start each sub-folder (a plug-in version such as EcoShot-1.3, holding SylevelPreview/plugin.json)
# is zipped into <sub-folder>.zip beside it. Usage: server.py [folder]; by default the folder of this file.
import functools, http.server, os, shutil, sys

folder = os.path.abspath(sys.argv[1] if len(sys.argv) > 1 else os.path.dirname(__file__))
for name in os.listdir(folder):
    path = os.path.join(folder, name)
    if os.path.isdir(path):
        shutil.make_archive(path, "zip", path)

handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=folder)
http.server.ThreadingHTTPServer(("127.0.0.1", 8000), handler).serve_forever()
