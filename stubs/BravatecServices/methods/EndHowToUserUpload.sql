-- reply: value
-- json: Ended
-- Ends the upload of a how-to video: its parts (base64, each decoded) become the file howto/<Id><.ext>, ready for approval;
-- answers true, or false when no part came.
INSERT OR REPLACE INTO Blobs (Container, File_Name, Content_Type, Content)
SELECT 'howto', u.File_Name,
	CASE lower(substr(u.File_Name, instr(u.File_Name, '.'))) WHEN '.mov' THEN 'video/quicktime' WHEN '.webm' THEN 'video/webm' ELSE 'video/mp4' END,
	(SELECT unhex(group_concat(hex(base64_decode(p)), '')) FROM (SELECT Base64 AS p FROM Upload_Parts WHERE Container = 'howto' AND Id = @Id ORDER BY ChunkNo))
FROM HowTo_Uploads u
WHERE u.Id = @Id AND u.Ended IS NULL AND u.File_Name IS NOT NULL
	AND u.MultiUserId = (SELECT MultiUserId FROM UserSessions WHERE Session_Guid = @Session)
	AND EXISTS (SELECT 1 FROM Upload_Parts WHERE Container = 'howto' AND Id = @Id);
UPDATE HowTo_Uploads SET Ended = @Now WHERE Id = @Id AND changes() = 1;
DELETE FROM Upload_Parts WHERE Container = 'howto' AND Id = @Id AND (SELECT Ended FROM HowTo_Uploads WHERE Id = @Id) IS NOT NULL;
SELECT CASE WHEN Ended IS NOT NULL THEN 'true' ELSE 'false' END AS Ended FROM HowTo_Uploads WHERE Id = @Id;
