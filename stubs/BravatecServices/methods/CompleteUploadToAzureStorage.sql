-- reply: object
-- Puts the uploaded parts of a file together (each base64 decoded) and stores it in the container
-- under its file name; answers the file's name and address, or nothing when no part came.
INSERT OR REPLACE INTO Blobs (Container, File_Name, Content_Type, Content)
SELECT @Container, @FileName,
	CASE lower(replace(@FileName, rtrim(@FileName, replace(@FileName, '.', '')), ''))
		WHEN 'png' THEN 'image/png' WHEN 'jpg' THEN 'image/jpeg' WHEN 'jpeg' THEN 'image/jpeg' WHEN 'gif' THEN 'image/gif'
		WHEN 'pdf' THEN 'application/pdf' WHEN 'mp4' THEN 'video/mp4' WHEN 'txt' THEN 'text/plain'
		ELSE 'application/octet-stream' END,
	(SELECT unhex(group_concat(hex(base64_decode(p)), '')) FROM (SELECT Bytes AS p FROM Upload_Chunks WHERE Container = @Container AND File_Name = @FileName ORDER BY ChunkNo))
WHERE EXISTS (SELECT 1 FROM Upload_Chunks WHERE Container = @Container AND File_Name = @FileName);
DELETE FROM Upload_Chunks WHERE Container = @Container AND File_Name = @FileName;
SELECT File_Name AS FileName, @BaseUrl || '/blob/' || Container || '/' || replace(File_Name, ' ', '%20') AS Url
FROM Blobs WHERE Container = @Container AND File_Name = @FileName;
