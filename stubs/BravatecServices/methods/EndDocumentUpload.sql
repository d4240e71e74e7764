-- reply: value
-- Puts the uploaded parts of a document together (each base64 decoded) and stores the file as documents/<Id>_<FileName>;
-- answers the file's name, or nothing when no part came.
INSERT OR REPLACE INTO Blobs (Container, File_Name, Content_Type, Content)
SELECT 'documents', d.DocumentId || '_' || d.FileName,
	CASE lower(coalesce(@FileExtension, '')) WHEN 'png' THEN 'image/png' WHEN 'pdf' THEN 'application/pdf' ELSE 'image/jpeg' END,
	(SELECT unhex(group_concat(hex(base64_decode(p)), '')) FROM (SELECT Base64 AS p FROM Upload_Parts WHERE Container = 'documents' AND Id = @Id ORDER BY ChunkNo))
FROM Documents d
WHERE d.DocumentId = @Id AND EXISTS (SELECT 1 FROM Upload_Parts WHERE Container = 'documents' AND Id = @Id);
DELETE FROM Upload_Parts WHERE Container = 'documents' AND Id = @Id;
SELECT d.FileName FROM Documents d JOIN Blobs b ON b.Container = 'documents' AND b.File_Name = d.DocumentId || '_' || d.FileName
WHERE d.DocumentId = @Id;
