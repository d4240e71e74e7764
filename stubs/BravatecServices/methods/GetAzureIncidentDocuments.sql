-- The uploaded documents of an incident with the addresses they are served at.
SELECT d.DocumentId, d.MultiUserId, coalesce(d.ItemId, 0) AS ItemId, d.Active, d.UploadDate, d.DefaultDocument, d.CreateId, d.DocumentType, d.FileName,
	@BaseUrl || '/blob/documents/' || d.DocumentId || '_' || replace(d.FileName, ' ', '%20') AS AzureUrl
FROM Incident_Documents i
JOIN Documents d ON d.DocumentId = i.DocumentId
JOIN Blobs b ON b.Container = 'documents' AND b.File_Name = d.DocumentId || '_' || d.FileName
WHERE i.IncidentId = @IncidentId
ORDER BY d.DocumentId;
