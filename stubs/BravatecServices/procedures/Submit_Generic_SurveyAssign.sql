-- reply: value
-- Submits a survey assignment.
UPDATE Generic_SurveyAssign SET Status = 'Submitted', Percentage_Complete = 100, Submit_Id = @Submit_Id, Submit_Date = @Now
WHERE SurveyAssignId = @SurveyAssignId AND Status <> 'Submitted';
SELECT CASE changes() WHEN 1 THEN 'Success' ELSE 'Not found' END;
