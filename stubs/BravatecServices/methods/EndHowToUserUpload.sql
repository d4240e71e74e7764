-- reply: value
-- json: Ended
-- Ends the upload of a how-to video: its parts (base64, decoded here) become the file howto/<Id><.ext>, ready for approval;
-- answers true, or false when no part came. The parts are read as bytes (a blob), whose substrings SQLite finds at once.
WITH RECURSIVE
	data(text) AS (SELECT CAST(group_concat(Base64, '') AS BLOB) FROM (SELECT Base64 FROM Upload_Parts WHERE Container = 'howto' AND Id = @Id ORDER BY ChunkNo)),
	quad(i) AS (SELECT 1 UNION ALL SELECT i + 4 FROM quad, data WHERE i + 4 <= length(data.text)),
	vals(i, c3, c4, v) AS (
		SELECT i, CAST(substr(text, i + 2, 1) AS TEXT), CAST(substr(text, i + 3, 1) AS TEXT),
			((instr('ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/', substr(text, i, 1)) - 1) << 18)
			| ((instr('ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/', substr(text, i + 1, 1)) - 1) << 12)
			| (max(instr('ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/', substr(text, i + 2, 1)) - 1, 0) << 6)
			| max(instr('ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/', substr(text, i + 3, 1)) - 1, 0)
		FROM quad, data),
	hex(i, h) AS (SELECT i, substr(printf('%06X', v), 1, CASE WHEN c3 = '=' THEN 2 WHEN c4 = '=' THEN 4 ELSE 6 END) FROM vals)
INSERT OR REPLACE INTO Blobs (Container, File_Name, Content_Type, Content)
SELECT 'howto', u.File_Name,
	CASE lower(substr(u.File_Name, instr(u.File_Name, '.'))) WHEN '.mov' THEN 'video/quicktime' WHEN '.webm' THEN 'video/webm' ELSE 'video/mp4' END,
	(SELECT unhex(group_concat(h, '')) FROM (SELECT h FROM hex ORDER BY i))
FROM HowTo_Uploads u
WHERE u.Id = @Id AND u.Ended IS NULL AND u.File_Name IS NOT NULL
	AND u.MultiUserId = (SELECT MultiUserId FROM UserSessions WHERE Session_Guid = @Session)
	AND EXISTS (SELECT 1 FROM Upload_Parts WHERE Container = 'howto' AND Id = @Id);
UPDATE HowTo_Uploads SET Ended = @Now WHERE Id = @Id AND changes() = 1;
DELETE FROM Upload_Parts WHERE Container = 'howto' AND Id = @Id AND (SELECT Ended FROM HowTo_Uploads WHERE Id = @Id) IS NOT NULL;
SELECT CASE WHEN Ended IS NOT NULL THEN 'true' ELSE 'false' END AS Ended FROM HowTo_Uploads WHERE Id = @Id;
