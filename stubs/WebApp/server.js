// Stand-in for the client's web application (not rebuilt): it answers deletefile.php, to which PDFUtility's
// DeleteOldOutputFile posts each old output link, and logs what it got, one line a request.
// Usage: node server.js [port] [log file]   (defaults: 8090, standard output only)
const http = require('http');
const fs = require('fs');
const [port = '8090', logFile] = process.argv.slice(2);

http.createServer((req, res) => {
  let body = '';
  req.on('data', chunk => (body += chunk));
  req.on('end', () => {
    const line = `${new Date().toISOString()} ${req.method} ${req.url} ${body}`;
    console.log(line);
    if (logFile) fs.appendFileSync(logFile, line + '\n');
    const found = req.method === 'POST' && req.url.endsWith('/deletefile.php');
    res.writeHead(found ? 200 : 404, { 'Content-Type': 'text/plain' });
    res.end(found ? 'deleted' : 'not found');
  });
}).listen(Number(port), '127.0.0.1');
