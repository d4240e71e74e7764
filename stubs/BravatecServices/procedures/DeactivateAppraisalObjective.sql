-- Takes an objective off an employee's list (it stays, inactive); answers how many were changed.
UPDATE Appraisal_Objectives SET Active = 0, AmendId = @AmendId, AmendDate = @Now
WHERE AppraisalObjectiveId = @AppraisalObjectiveId AND Active = 1;
SELECT changes() AS Updated;
