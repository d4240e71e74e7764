-- The live surveys of a user's organisation.
SELECT s.SurveyId AS Id, s.Title, s.Description, s.Active, s.Display_Type, s.LiveStartDate, s.LiveEndDate
FROM Generic_Survey s
JOIN MultiUsers mu ON mu.MultiId = s.MultiId
WHERE mu.MultiUserId = @MultiUserId AND s.Active = 1
ORDER BY s.SurveyId;
