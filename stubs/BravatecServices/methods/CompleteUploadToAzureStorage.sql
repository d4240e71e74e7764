-- reply: object
-- Puts the uploaded parts of a file together (each part base64 decoded on its own) and stores it in the container
-- under its file name; answers the file's name and address, or nothing when no part came.
WITH RECURSIVE
	parts(ChunkNo, text) AS (SELECT ChunkNo, Bytes FROM Upload_Chunks WHERE Container = @Container AND File_Name = @FileName),
	quad(c, i) AS (SELECT ChunkNo, 1 FROM parts UNION ALL SELECT c, i + 4 FROM quad JOIN parts ON parts.ChunkNo = quad.c WHERE i + 4 <= length(parts.text)),
	vals(c, i, c3, c4, v) AS (
		SELECT c, i, substr(text, i + 2, 1), substr(text, i + 3, 1),
			((instr('ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/', substr(text, i, 1)) - 1) << 18)
			| ((instr('ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/', substr(text, i + 1, 1)) - 1) << 12)
			| (max(instr('ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/', substr(text, i + 2, 1)) - 1, 0) << 6)
			| max(instr('ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/', substr(text, i + 3, 1)) - 1, 0)
		FROM quad JOIN parts ON parts.ChunkNo = quad.c),
	hex(c, i, h) AS (SELECT c, i, substr(printf('%06X', v), 1, CASE WHEN c3 = '=' THEN 2 WHEN c4 = '=' THEN 4 ELSE 6 END) FROM vals)
INSERT OR REPLACE INTO Blobs (Container, File_Name, Content_Type, Content)
SELECT @Container, @FileName,
	CASE lower(replace(@FileName, rtrim(@FileName, replace(@FileName, '.', '')), ''))
		WHEN 'png' THEN 'image/png' WHEN 'jpg' THEN 'image/jpeg' WHEN 'jpeg' THEN 'image/jpeg' WHEN 'gif' THEN 'image/gif'
		WHEN 'pdf' THEN 'application/pdf' WHEN 'mp4' THEN 'video/mp4' WHEN 'txt' THEN 'text/plain'
		ELSE 'application/octet-stream' END,
	(SELECT unhex(group_concat(h, '')) FROM (SELECT h FROM hex ORDER BY c, i))
WHERE EXISTS (SELECT 1 FROM Upload_Chunks WHERE Container = @Container AND File_Name = @FileName);
DELETE FROM Upload_Chunks WHERE Container = @Container AND File_Name = @FileName;
SELECT File_Name AS FileName, @BaseUrl || '/blob/' || Container || '/' || replace(File_Name, ' ', '%20') AS Url
FROM Blobs WHERE Container = @Container AND File_Name = @FileName;
