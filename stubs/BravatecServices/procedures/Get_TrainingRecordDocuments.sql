-- The active training records of a user that have evidence (documents of type TrainingRecord) attached.
SELECT DISTINCT t.TrainingRecordId, d.DocumentType
FROM TrainingRecords t
JOIN Documents d ON d.ItemId = t.TrainingRecordId AND d.DocumentType = 'TrainingRecord' AND d.Active = 1
WHERE t.MultiUserId = @MultiUserId AND t.Active = 1
ORDER BY t.TrainingRecordId;
