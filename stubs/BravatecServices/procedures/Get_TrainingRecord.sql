-- A user's training records (or one record).
SELECT TrainingRecordId, MultiUserId, Description, Outcome, Supplier, Department, StartDate, EndDate, CreateDate, AmendDate,
	Location, Comments, Active, CreateId, ExternalReference, ProductId, AmendId
FROM TrainingRecords
WHERE (@TrainingRecordId IS NULL OR TrainingRecordId = @TrainingRecordId)
	AND (@MultiUserId IS NULL OR MultiUserId = @MultiUserId)
ORDER BY StartDate DESC;
