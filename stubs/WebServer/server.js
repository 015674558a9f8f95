// Stands in for the kiosk's local web server at localhost:8083 (the one StartWebServer.bat starts on the
// kiosk): serves the files of a folder, the one holding html/, so http://localhost:8083/html/<FilePath>
// reaches <folder>/html/<FilePath>. Loopback only. Runs as a process named node, which
// WebBrowserController looks for.  Usage: node server.js [folder (default: the current one)] [port (8083)]
const http = require('http'), fs = require('fs'), path = require('path');
const root = path.resolve(process.argv[2] || '.');
const port = Number(process.argv[3] || 8083);
const types = { '.html': 'text/html', '.htm': 'text/html', '.js': 'text/javascript', '.css': 'text/css',
  '.json': 'application/json', '.png': 'image/png', '.jpg': 'image/jpeg', '.svg': 'image/svg+xml' };

function serve(req, res) {
  let file = path.join(root, decodeURIComponent(new URL(req.url, 'http://localhost').pathname));
  if (file !== root && !file.startsWith(root + path.sep)) { res.writeHead(403); return res.end(); }
  if (fs.existsSync(file) && fs.statSync(file).isDirectory()) file = path.join(file, 'index.html');
  fs.readFile(file, (err, data) => {
    if (err) { res.writeHead(404, { 'Content-Type': 'text/plain' }); return res.end('Not found'); }
    res.writeHead(200, { 'Content-Type': types[path.extname(file).toLowerCase()] || 'application/octet-stream' });
    res.end(data);
  });
}

// localhost may resolve to either loopback address; ::1 is skipped where the machine has no IPv6.
http.createServer(serve).listen(port, '127.0.0.1', () => console.log(`serving ${root} on http://localhost:${port}/`));
http.createServer(serve).listen(port, '::1').on('error', () => {});
