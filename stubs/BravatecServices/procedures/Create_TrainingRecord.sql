-- Creates a training record (TrainingRecordId NULL or 0) or rewrites the given one (Active 0 archives it);
-- answers the record's id as Column1.
UPDATE TrainingRecords SET MultiUserId = @MultiUserId, Description = @Description, Outcome = @Outcome, Supplier = @Supplier, Department = @Department,
	StartDate = @StartDate, EndDate = @EndDate, Location = @Location, Comments = @Comments, Active = @Active, AmendId = @AmendId,
	AmendDate = COALESCE(@AmendDate, @Now)
WHERE TrainingRecordId = @TrainingRecordId AND @TrainingRecordId <> 0;
INSERT INTO TrainingRecords (MultiUserId, Description, Outcome, Supplier, Department, StartDate, EndDate, Location, Comments, Active, CreateId, CreateDate, AmendId, AmendDate)
SELECT @MultiUserId, @Description, @Outcome, @Supplier, @Department, @StartDate, @EndDate, @Location, @Comments, @Active, @CreateId, COALESCE(@CreateDate, @Now), @AmendId, COALESCE(@AmendDate, @Now)
WHERE COALESCE(@TrainingRecordId, 0) = 0;
SELECT CAST(CASE WHEN COALESCE(@TrainingRecordId, 0) = 0 THEN last_insert_rowid() ELSE @TrainingRecordId END AS TEXT) AS Column1;
