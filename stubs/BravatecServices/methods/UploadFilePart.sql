-- reply: value
-- One part (base64) of a file being uploaded: for a record of a container (Container, Id, ChunkNo; EndDocumentUpload puts
-- the parts together), or of the user's how-to video (only FileName '<upload id><.ext>': the parts come in order and
-- EndHowToUserUpload puts them together).
UPDATE HowTo_Uploads SET File_Name = @FileName
WHERE @Container IS NULL AND Id = CAST(@FileName AS INTEGER) AND Ended IS NULL
	AND MultiUserId = (SELECT MultiUserId FROM UserSessions WHERE Session_Guid = @Session);
INSERT OR REPLACE INTO Upload_Parts (Container, Id, ChunkNo, Base64)
SELECT coalesce(@Container, 'howto'), coalesce(@Id, CAST(@FileName AS INTEGER)),
	coalesce(@ChunkNo, (SELECT coalesce(max(ChunkNo), 0) + 1 FROM Upload_Parts WHERE Container = 'howto' AND Id = CAST(@FileName AS INTEGER))),
	@BytesBase64String
WHERE @Container IS NOT NULL OR changes() = 1;
SELECT CASE WHEN changes() = 1 THEN 'Success' ELSE 'No such upload' END;
