#!/usr/bin/env python3
"""Stand-in for the IxvaRel document web system, for trying Print IxvaRel and for its tests.

It serves what the program calls: the login, the JSON lists of companies, folders and
subfolders, the document upload and the logout, for the clients in a data file (dados.json
beside this file unless a third argument names another), and keeps the uploaded files with
their fields in the uploads folder. It listens on 127.0.0.1; port 0 takes a free one.

    python3 stubs/ixvarel/servidor.py PORT UPLOADS_FOLDER [DATA_FILE]
"""
import html
import json
import os
import re
import secrets
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

LOGIN = "/ixvarel/home/login"
PRINCIPAL = "/ixvarel/home/principal"
LISTA = "/ixvarel/documento/listar-documentos"
JSON = "/ixvarel/print_ixvarel/json/"


def multipart(content_type, body):
    """Fields and files of a multipart body; the closing boundary may be missing."""
    fields, files = {}, {}
    m = re.search(r"boundary=([^;]+)", content_type or "")
    if not m:
        return fields, files
    for part in (b"\r\n" + body).split(b"\r\n--" + m.group(1).strip('"').encode()):
        if part.startswith(b"--"):
            break
        head, sep, data = part[2:].partition(b"\r\n\r\n")
        name = re.search(rb'; name="([^"]*)"', head)
        if not sep or not name:
            continue
        filename = re.search(rb'filename="([^"]*)"', head)
        if filename:
            files[name.group(1).decode()] = (filename.group(1).decode(), data)
        else:
            fields[name.group(1).decode()] = data.decode()
    return fields, files


class Servidor(ThreadingHTTPServer):
    def __init__(self, porta, uploads, dados):
        super().__init__(("127.0.0.1", porta), Requisicao)
        self.uploads = uploads
        with open(dados, encoding="utf-8") as f:
            self.clientes = json.load(f)
        self.sessoes = {}
        self.trava = threading.Lock()


class Requisicao(BaseHTTPRequestHandler):
    def sessao(self):
        m = re.search(r"sessao=(\w+)", self.headers.get("Cookie", ""))
        return m and m.group(1)

    def codigo(self):
        """The code of the session's client, or None without a session."""
        return self.server.sessoes.get(self.sessao())

    def redireciona(self, destino, cookie=None):
        self.send_response(302)
        self.send_header("Location", destino)
        if cookie:
            self.send_header("Set-Cookie", cookie)
        self.send_header("Content-Length", "0")
        self.end_headers()

    def responde(self, corpo, tipo="text/html; charset=utf-8"):
        dados = corpo.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", tipo)
        self.send_header("Content-Length", str(len(dados)))
        self.end_headers()
        self.wfile.write(dados)

    def do_GET(self):
        codigo = self.codigo()
        if self.path == LOGIN:
            self.responde("<html><body><h1>IxvaRel</h1><p>Entre com empresa, usuário e senha.</p></body></html>")
        elif codigo is None:
            self.redireciona(LOGIN)
        elif self.path == PRINCIPAL:
            self.responde("<html><body><h1>IxvaRel</h1><p>Bem-vindo.</p></body></html>")
        elif self.path == LISTA:
            itens = "".join("<li>%s: %s</li>" % (html.escape(d["campos"]["inp_titulo"]), html.escape(d["arquivo"]))
                            for d in self.documentos() if d["cliente"] == codigo)
            self.responde("<html><body><h1>Documentos</h1><ul>%s</ul></body></html>" % itens)
        else:
            self.send_error(404)

    def do_POST(self):
        corpo = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        campos, arquivos = multipart(self.headers.get("Content-Type"), corpo)
        if self.path == "/ixvarel/home/logar":
            cliente = self.server.clientes.get(campos.get("inp_codigo"))
            if cliente and campos.get("inp_senha") and cliente["usuarios"].get(campos.get("inp_login")) == campos["inp_senha"]:
                sessao = secrets.token_hex(16)
                self.server.sessoes[sessao] = campos["inp_codigo"]
                self.redireciona(PRINCIPAL, "sessao=%s; Path=/" % sessao)
            else:
                self.redireciona(LOGIN)
            return
        if self.path == "/ixvarel/home/logout":
            self.server.sessoes.pop(self.sessao(), None)
            self.redireciona(LOGIN)
            return
        codigo = self.codigo()
        cliente = self.server.clientes.get(codigo)
        if codigo is None:
            self.redireciona(LOGIN)
        elif self.path == JSON + "get-empresa":
            self.lista(cliente["empresas"])
        elif self.path == JSON + "get-pastas":
            self.lista(cliente["pastas"])
        elif self.path == JSON + "get-subpastas":
            pasta = self.pasta(cliente, campos.get("inp_pasta_id"))
            self.lista(pasta["subpastas"] if pasta else [])
        elif self.path == "/ixvarel/documento/cadastrar":
            self.cadastra(codigo, campos, arquivos)
        else:
            self.send_error(404)

    def lista(self, itens):
        self.responde(json.dumps([{"id": i["id"], "nome": i["nome"]} for i in itens]), "application/json")

    @staticmethod
    def pasta(cliente, id_pasta):
        return next((p for p in cliente["pastas"] if str(p["id"]) == id_pasta), None)

    def cadastra(self, codigo, campos, arquivos):
        cliente = self.server.clientes[codigo]
        pasta = self.pasta(cliente, campos.get("opt_pasta"))
        arquivo = arquivos.get("inp_arquivo[]")
        valido = (any(str(e["id"]) == campos.get("opt_empresa") for e in cliente["empresas"]) and pasta
                  and ("opt_subpasta1" not in campos or any(str(s["id"]) == campos["opt_subpasta1"] for s in pasta["subpastas"]))
                  and campos.get("inp_titulo") and arquivo and arquivo[0])
        if not valido:
            self.redireciona(PRINCIPAL)
            return
        nome = re.split(r"[\\/]", arquivo[0])[-1]
        with self.server.trava:
            numero = len(self.documentos()) + 1
            guardado = "%d-%s" % (numero, nome)
            with open(os.path.join(self.server.uploads, guardado), "wb") as f:
                f.write(arquivo[1])
            with open(os.path.join(self.server.uploads, "%d.json" % numero), "w", encoding="utf-8") as f:
                json.dump({"cliente": codigo, "campos": campos, "arquivo": guardado}, f, ensure_ascii=False)
        self.redireciona(LISTA)

    def documentos(self):
        pasta = self.server.uploads
        nomes = sorted(n for n in os.listdir(pasta) if n.endswith(".json"))
        documentos = []
        for nome in nomes:
            with open(os.path.join(pasta, nome), encoding="utf-8") as f:
                documentos.append(json.load(f))
        return documentos


def main():
    if len(sys.argv) < 3:
        sys.exit(__doc__)
    os.makedirs(sys.argv[2], exist_ok=True)
    dados = sys.argv[3] if len(sys.argv) > 3 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "dados.json")
    servidor = Servidor(int(sys.argv[1]), sys.argv[2], dados)
    print("http://127.0.0.1:%d" % servidor.server_address[1], flush=True)
    servidor.serve_forever()


if __name__ == "__main__":
    main()
