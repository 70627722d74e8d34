# The printers' web pages (the MIB methods that read an HTML page): serves stubs/printer/www on port 80
# of each printer address of snmpd.conf. Started by start.sh.
import functools, http.server, os, sys, threading

handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=os.path.join(os.path.dirname(os.path.abspath(__file__)), 'www'))
servers = [http.server.ThreadingHTTPServer((address, 80), handler) for address in sys.argv[1:]]
for server in servers[1:]:
    threading.Thread(target=server.serve_forever, daemon=True).start()
servers[0].serve_forever()
