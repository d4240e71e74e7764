-- Active documents of a kind attached to a record (MultiUserId -1: whoever uploaded them).
SELECT DocumentId, MultiUserId, ItemId, Active, UploadDate, DefaultDocument, CreateId, DocumentType, FileName
FROM Documents
WHERE Active = 1
	AND (@DocumentType IS NULL OR DocumentType = @DocumentType)
	AND (@ItemId IS NULL OR ItemId = @ItemId)
	AND (@MultiUserId IS NULL OR @MultiUserId = -1 OR MultiUserId = @MultiUserId)
ORDER BY DocumentId;
