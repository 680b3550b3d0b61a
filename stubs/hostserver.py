#!/usr/bin/env python3
# 替身：查IP网站与托管服务器（仅标准库），监听 127.0.0.1:8080。
# GET /ip 返回调用方地址；POST /api/GetOperator 按C段查自带的小表得地区与运营商；GET /Client/<文件> 返回 stubs/Client 下的文件。
import json, os
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

CLIENT = os.path.join(os.path.dirname(os.path.abspath(__file__)), "Client")
# C段 -> (地区, 运营商)，即 stubs/start 两个出口IP所在的C段
AREAS = {"127.0.0": ("北京", "电信"), "127.0.1": ("上海", "联通")}


class Handler(BaseHTTPRequestHandler):
    def reply(self, code, body):
        head = "HTTP/1.0 %d %s\r\nContent-Length: %d\r\n\r\n" % (code, self.responses[code][0], len(body))
        self.wfile.write(head.encode() + body)

    def do_GET(self):
        if self.path == "/ip":
            return self.reply(200, self.client_address[0].encode())
        path = os.path.join(CLIENT, os.path.basename(self.path))
        if not self.path.startswith("/Client/") or not os.path.isfile(path):
            return self.reply(404, b"")
        with open(path, "rb") as f:
            self.reply(200, f.read())

    def do_POST(self):
        if self.path != "/api/GetOperator":
            return self.reply(404, b"")
        ip = json.loads(self.rfile.read(int(self.headers["Content-Length"])))["ip"]
        area, opera = AREAS.get(ip.rsplit(".", 1)[0], ("", ""))
        self.reply(200, json.dumps({"Area": area, "Operator": opera}).encode())


ThreadingHTTPServer(("127.0.0.1", 8080), Handler).serve_forever()
