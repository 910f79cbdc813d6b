#!/usr/bin/env python3
"""Stand-in for the LiveJournal server: the LJ.XMLRPC methods this project and its tests call,
with accounts from the command line and journals held in memory.

It listens on 127.0.0.1 and also takes requests sent to it as an HTTP proxy, so a client whose
URL is LiveJournal's own reaches it with http_proxy=http://127.0.0.1:PORT.

    python3 stubs/livejournal.py --port 8080 --user alice:secret [--user ...] [--page-size 100]
"""
import argparse
import datetime
import hashlib
import random
import secrets
import urllib.parse
from xmlrpc.client import Binary, Fault
from xmlrpc.server import SimpleXMLRPCRequestHandler, SimpleXMLRPCServer

TIME = "%Y-%m-%d %H:%M:%S"


def md5(text):
    return hashlib.md5(text.encode("utf-8")).hexdigest()


def text(value):
    """LiveJournal sends text that is not plain ASCII as base64 of its UTF-8."""
    return value if value.isascii() else Binary(value.encode("utf-8"))


class Handler(SimpleXMLRPCRequestHandler):
    def is_rpc_path_valid(self):
        # A proxied request names the whole URL, a direct one only the path.
        return urllib.parse.urlsplit(self.path).path == "/interface/xmlrpc"


class LiveJournal:
    def __init__(self, users, page_size):
        self.accounts = {}
        for number, account in enumerate(users, 1):
            name, password = account.split(":", 1)
            self.accounts[name] = {"userid": number, "password": password, "entries": [], "syncitems": []}
        self.page_size = page_size
        self.challenges = set()
        self.last_sync = None

    def authenticate(self, request):
        account = self.accounts.get(request.get("username"))
        if account is None:
            raise Fault(100, "Invalid username")
        challenge = request.get("auth_challenge")
        if request.get("auth_method") != "challenge" or challenge not in self.challenges:
            raise Fault(105, "Invalid or used challenge")
        self.challenges.discard(challenge)
        if request.get("auth_response") != md5(challenge + md5(account["password"])):
            raise Fault(101, "Invalid password")
        return account

    def sync_time(self):
        """The server's time, moved on where needed so that no two changes share one."""
        now = datetime.datetime.now(datetime.timezone.utc).replace(microsecond=0, tzinfo=None)
        if self.last_sync is not None and now <= self.last_sync:
            now = self.last_sync + datetime.timedelta(seconds=1)
        self.last_sync = now
        return now.strftime(TIME)

    def changes(self, account, request):
        """Entries changed after lastsync, oldest change first."""
        lastsync = request.get("lastsync", "")
        return sorted((e for e in account["entries"] if e["sync"] > lastsync), key=lambda e: e["sync"])

    def getchallenge(self):
        challenge = "c0:" + secrets.token_hex(16)
        self.challenges.add(challenge)
        now = int(datetime.datetime.now(datetime.timezone.utc).timestamp())
        return {"challenge": challenge, "server_time": now, "expire_time": now + 60, "auth_scheme": "c0"}

    def login(self, request):
        account = self.authenticate(request)
        return {"fullname": request["username"], "userid": account["userid"]}

    def postevent(self, request):
        account = self.authenticate(request)
        entry = {
            "itemid": len(account["entries"]) + 1,
            "anum": random.randrange(256),
            "event": request["event"],
            "subject": request.get("subject", ""),
            "security": request.get("security", "public"),
            "eventtime": "%04d-%02d-%02d %02d:%02d:00" % tuple(request[k] for k in ("year", "mon", "day", "hour", "min")),
            "sync": self.sync_time(),
        }
        account["entries"].append(entry)
        account["syncitems"].append({"item": "L-%d" % entry["itemid"], "action": "create", "time": entry["sync"]})
        return {"itemid": entry["itemid"], "anum": entry["anum"]}

    def addcomment(self, request):
        """A comment counts only as a sync item of kind C in the commenter's own journal."""
        account = self.authenticate(request)
        talkid = len(account["syncitems"]) + 1
        account["syncitems"].append({"item": "C-%d" % talkid, "action": "create", "time": self.sync_time()})
        return {"status": "OK", "dtalkid": talkid}

    def getevents(self, request):
        account = self.authenticate(request)
        if request.get("selecttype") == "lastn":
            entries = [e for e in account["entries"] if e["eventtime"] < request.get("beforedate", "9999")]
            entries = sorted(entries, key=lambda e: e["eventtime"], reverse=True)[:request.get("howmany", 20)]
        elif request.get("selecttype") == "syncitems":
            entries = self.changes(account, request)[:self.page_size]
        else:
            raise Fault(203, "Invalid selecttype")
        events = []
        for e in entries:
            event = {"itemid": e["itemid"], "eventtime": e["eventtime"], "event": text(e["event"]), "subject": text(e["subject"])}
            if e["security"] != "public":
                event["security"] = e["security"]
            events.append(event)
        return {"events": events}

    def syncitems(self, request):
        changes = [i for i in self.authenticate(request)["syncitems"] if i["time"] > request.get("lastsync", "")]
        page = changes[:self.page_size]
        return {"syncitems": page, "count": len(page), "total": len(changes)}

    def getdaycounts(self, request):
        days = {}
        for e in self.authenticate(request)["entries"]:
            days[e["eventtime"][:10]] = days.get(e["eventtime"][:10], 0) + 1
        return {"daycounts": [{"date": d, "count": n} for d, n in sorted(days.items())]}


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--user", action="append", default=[], help="NAME:PASSWORD, repeatable")
    parser.add_argument("--page-size", type=int, default=100)
    args = parser.parse_args()
    journal = LiveJournal(args.user, args.page_size)
    server = SimpleXMLRPCServer(("127.0.0.1", args.port), requestHandler=Handler)
    for name in ("getchallenge", "login", "postevent", "addcomment", "getevents", "syncitems", "getdaycounts"):
        server.register_function(getattr(journal, name), "LJ.XMLRPC." + name)
    print("LiveJournal stand-in on 127.0.0.1:%d" % args.port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
