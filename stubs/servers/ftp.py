# Stand-in for the Ellelia FTP server (vocal pack, specific songs, intro and origin-force clips,
# program updates): hands on to pyftpdlib, serving run/ftp read-only to the two credential
# pairs that Ellelia and Ellelia-Update send.
import os, sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

root = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "run", "ftp")
auth = DummyAuthorizer()
auth.add_user("<ftp-user>", "<ftp-password>", root, perm="elr")  # TaggOffline Common/UtilityFunctions.cs
auth.add_user("<FTP_USER>", "<FTP_PASSWORD>", root, perm="elr")  # AutoUpdate UtilityFunctions.cs
FTPHandler.authorizer = auth
FTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 21), FTPHandler).serve_forever()
