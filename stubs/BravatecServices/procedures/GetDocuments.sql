-- The active documents of one kind that a user added to an item (a message's attachments), with the address of each file.
SELECT d.DocumentId, d.MultiUserId, d.ItemId, d.Active, d.UploadDate, d.DefaultDocument, d.CreateId, d.DocumentType, d.FileName,
	@BaseUrl || '/blob/documents/' || d.DocumentId || '_' || replace(d.FileName, ' ', '%20') AS AzureUrl
FROM Documents d
WHERE d.Active = 1 AND d.ItemId = @ItemId AND d.DocumentType = @DocumentType
	AND (@MultiUserId IS NULL OR d.MultiUserId = @MultiUserId)
ORDER BY d.DocumentId;
