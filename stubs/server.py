"""Stand-in for the school's web server, which does not exist here: answers the sign-in and the
offline-video list from a JSON data file.  Usage: python3 stubs/server.py DATA.json PORT

The data file maps each school id to {"students": [UserData fields, "tbl_users_password" and
"DisableSubject"], "videos": [{"tbl_school_downloadablevideo_desc": MD5 of the .ech file, "subject_name": ...}]}."""
import json, sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs

data = json.load(open(sys.argv[1]))


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        form = {k: v[0] for k, v in parse_qs(self.rfile.read(int(self.headers["Content-Length"])).decode()).items()}
        school = data.get(form.get("school_id"), {"students": [], "videos": []})
        if self.path == "/dashboard/android_services/windows_app/locklogin.php":
            found = [s for s in school["students"] if s["tbl_users_phone"] == form.get("user_phone") and s["tbl_users_password"] == form.get("user_password")]
            answer = {"result": found[0] if found else None}
        elif self.path == "/dashboard/android_services/downloadable_videos/all_school_downloadableVideos.php":
            found = [s for s in school["students"] if s["tbl_users_id"] == form.get("user_id")]
            answer = {"DisableSubject": found[0].get("DisableSubject", "") if found else "", "result": school["videos"] or None}
        else:
            self.send_error(404)
            return
        body = json.dumps(answer).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(("127.0.0.1", int(sys.argv[2])), Handler).serve_forever()
