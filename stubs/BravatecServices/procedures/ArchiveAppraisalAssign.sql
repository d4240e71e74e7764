-- Archives an appraisal assign (Restore 1 brings it back); answers the assign's id.
UPDATE Appraisal_Assigns
SET ArchivedDate = CASE WHEN coalesce(@Restore, 0) = 1 THEN NULL ELSE @Now END,
	ArchivedById = CASE WHEN coalesce(@Restore, 0) = 1 THEN NULL ELSE @ArchivedById END
WHERE AppraisalAssignId = @AppraisalAssignId;
SELECT AppraisalAssignId AS Id FROM Appraisal_Assigns WHERE AppraisalAssignId = @AppraisalAssignId AND changes() = 1;
