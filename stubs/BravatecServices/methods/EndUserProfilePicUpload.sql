-- reply: value
-- Ends the upload of the session user's profile picture (Id: its configuration row, table 2 key 167): puts the uploaded parts
-- together (each base64 decoded), stores them as userprofilepics/<Id>.jpg and as its 100x100 thumbnail name (the same picture),
-- marks the row done and answers the picture's address; nothing when no part came or the row is not the user's.
INSERT OR REPLACE INTO Blobs (Container, File_Name, Content_Type, Content)
SELECT 'userprofilepics', g.Id || '.jpg' || n.suffix, 'image/jpeg', (SELECT unhex(group_concat(hex(base64_decode(p)), '')) FROM (SELECT Base64 AS p FROM Upload_Parts WHERE Container = 'userprofilepics' AND Id = @Id ORDER BY ChunkNo))
FROM Generic_Configuration g JOIN UserSessions s ON s.Session_Guid = @Session AND s.MultiUserId = g.Parent_Id
JOIN (SELECT '' AS suffix UNION ALL SELECT '-thumbnail100x100') n
WHERE g.Id = @Id AND g.Generic_Configuration_Table_Id = 2 AND g.Generic_Configuration_Key_Id = 167
	AND EXISTS (SELECT 1 FROM Upload_Parts WHERE Container = 'userprofilepics' AND Id = @Id);
DELETE FROM Upload_Parts WHERE Container = 'userprofilepics' AND Id = @Id;
UPDATE Generic_Configuration SET Value = 'Upload Complete', Amend_Date = @Now
WHERE Id = @Id AND EXISTS (SELECT 1 FROM Blobs WHERE Container = 'userprofilepics' AND File_Name = @Id || '.jpg');
SELECT @BaseUrl || '/blob/userprofilepics/' || @Id || '.jpg' AS Url
FROM Blobs WHERE Container = 'userprofilepics' AND File_Name = @Id || '.jpg';
