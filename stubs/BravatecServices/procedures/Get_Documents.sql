-- Documents of a type, of a user (-1: of no user) and/or of the items listed.
SELECT DocumentId, MultiUserId, ItemId, Active, UploadDate, DefaultDocument, CreateId, DocumentType, FileName, AzureUrl
FROM Documents
WHERE Active = 1
	AND (@DocumentType IS NULL OR DocumentType = @DocumentType)
	AND (@MultiUserId IS NULL OR MultiUserId = @MultiUserId)
	AND (@IdList IS NULL OR ItemId IN (SELECT value FROM json_each(@IdList)))
ORDER BY DocumentId;
