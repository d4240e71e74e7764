-- reply: object
-- Puts the uploaded chunks of a file together (base64 decoded here) and stores it as <Container>/<FileName>;
-- answers the file's name and address, or nothing when no chunk came.
WITH RECURSIVE
	data(text) AS (SELECT group_concat(Bytes, '') FROM (SELECT Bytes FROM Upload_Chunks WHERE Container = @Container AND File_Name = @FileName ORDER BY ChunkNo)),
	quad(i) AS (SELECT 1 UNION ALL SELECT i + 4 FROM quad, data WHERE i + 4 <= length(data.text)),
	vals(i, c3, c4, v) AS (
		SELECT i, substr(text, i + 2, 1), substr(text, i + 3, 1),
			((instr('ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/', substr(text, i, 1)) - 1) << 18)
			| ((instr('ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/', substr(text, i + 1, 1)) - 1) << 12)
			| (max(instr('ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/', substr(text, i + 2, 1)) - 1, 0) << 6)
			| max(instr('ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/', substr(text, i + 3, 1)) - 1, 0)
		FROM quad, data),
	hex(i, h) AS (SELECT i, substr(printf('%06X', v), 1, CASE WHEN c3 = '=' THEN 2 WHEN c4 = '=' THEN 4 ELSE 6 END) FROM vals)
INSERT OR REPLACE INTO Blobs (Container, File_Name, Content_Type, Content)
SELECT @Container, @FileName,
	CASE lower(replace(@FileName, rtrim(@FileName, replace(@FileName, '.', '')), ''))
		WHEN 'png' THEN 'image/png' WHEN 'jpg' THEN 'image/jpeg' WHEN 'jpeg' THEN 'image/jpeg' WHEN 'gif' THEN 'image/gif'
		WHEN 'pdf' THEN 'application/pdf' WHEN 'mp4' THEN 'video/mp4' WHEN 'txt' THEN 'text/plain'
		ELSE 'application/octet-stream' END,
	(SELECT unhex(group_concat(h, '')) FROM (SELECT h FROM hex ORDER BY i))
WHERE EXISTS (SELECT 1 FROM Upload_Chunks WHERE Container = @Container AND File_Name = @FileName);
DELETE FROM Upload_Chunks WHERE Container = @Container AND File_Name = @FileName;
SELECT File_Name AS FileName, @BaseUrl || '/blob/' || Container || '/' || replace(File_Name, ' ', '%20') AS Url
FROM Blobs WHERE Container = @Container AND File_Name = @FileName;
