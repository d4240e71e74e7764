-- reply: value
-- Ends the upload of the session user's profile picture (Id: its configuration row, table 2 key 167): puts the uploaded parts
-- together (base64 decoded here), stores them as userprofilepics/<Id>.jpg and as its 100x100 thumbnail name (the same picture),
-- marks the row done and answers the picture's address; nothing when no part came or the row is not the user's.
WITH RECURSIVE
	data(text) AS (SELECT group_concat(Base64, '') FROM (SELECT Base64 FROM Upload_Parts WHERE Container = 'userprofilepics' AND Id = @Id ORDER BY ChunkNo)),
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
SELECT 'userprofilepics', g.Id || '.jpg' || n.suffix, 'image/jpeg', (SELECT unhex(group_concat(h, '')) FROM (SELECT h FROM hex ORDER BY i))
FROM Generic_Configuration g JOIN UserSessions s ON s.Session_Guid = @Session AND s.MultiUserId = g.Parent_Id
JOIN (SELECT '' AS suffix UNION ALL SELECT '-thumbnail100x100') n
WHERE g.Id = @Id AND g.Generic_Configuration_Table_Id = 2 AND g.Generic_Configuration_Key_Id = 167
	AND EXISTS (SELECT 1 FROM Upload_Parts WHERE Container = 'userprofilepics' AND Id = @Id);
DELETE FROM Upload_Parts WHERE Container = 'userprofilepics' AND Id = @Id;
UPDATE Generic_Configuration SET Value = 'Upload Complete', Amend_Date = @Now
WHERE Id = @Id AND EXISTS (SELECT 1 FROM Blobs WHERE Container = 'userprofilepics' AND File_Name = @Id || '.jpg');
SELECT @BaseUrl || '/blob/userprofilepics/' || @Id || '.jpg' AS Url
FROM Blobs WHERE Container = 'userprofilepics' AND File_Name = @Id || '.jpg';
