// Stand-in for Amazon S3, which this machine cannot reach: it serves the bucket pdislogs that IxroTix uploads
// its logs to. s3rver (npm) keeps the objects in a folder; in front of it this script decodes the SDK's
// aws-chunked upload framing, so that s3rver stores each object's own bytes. s3rver lets in the key id and
// secret S3RVER, which IxroTix's App.config gives; as the framing is decoded, the payload signatures are not
// checked. Point the SDK at it with AWS_ENDPOINT_URL_S3=http://127.0.0.1:<port>.
// Usage: node start.js [port] [folder]   (defaults: 4568, ./data; s3rver itself listens on port + 1)
const http = require('http');
const S3rver = require('s3rver');
const [port = '4568', directory = 'data'] = process.argv.slice(2);
const inner = Number(port) + 1;

// aws-chunked: "<hex size>;chunk-signature=<signature>\r\n<data>\r\n" for each chunk, ending in a chunk of size 0.
function decodeChunks(body) {
  const chunks = [];
  for (let at = 0; at < body.length; ) {
    const end = body.indexOf('\r\n', at);
    const size = parseInt(body.toString('latin1', at, end).split(';')[0], 16);
    if (!size) break;
    chunks.push(body.subarray(end + 2, end + 2 + size));
    at = end + 2 + size + 2;
  }
  return Buffer.concat(chunks);
}

function forward(req, res) {
  const parts = [];
  req.on('data', part => parts.push(part));
  req.on('end', () => {
    let body = Buffer.concat(parts);
    const headers = { ...req.headers };
    if ((headers['x-amz-content-sha256'] || '').startsWith('STREAMING-')) {
      body = decodeChunks(body);
      headers['x-amz-content-sha256'] = 'UNSIGNED-PAYLOAD';
      headers['content-length'] = String(body.length);
      const encoding = (headers['content-encoding'] || '').replace(/aws-chunked,?/, '');
      if (encoding) headers['content-encoding'] = encoding;
      else delete headers['content-encoding'];
      delete headers['x-amz-decoded-content-length'];
    }
    const inside = http.request({ host: '127.0.0.1', port: inner, method: req.method, path: req.url, headers }, answer => {
      res.writeHead(answer.statusCode, answer.headers);
      answer.pipe(res);
    });
    inside.on('error', err => { res.writeHead(502); res.end(String(err)); });
    inside.end(body);
  });
}

new S3rver({ port: inner, address: '127.0.0.1', directory, silent: true, allowMismatchedSignatures: true,
  configureBuckets: [{ name: 'pdislogs' }] }).run(err => {
  if (err) throw err;
  http.createServer(forward).listen(Number(port), '127.0.0.1', () => console.log(`S3 stand-in on 127.0.0.1:${port}`));
});
