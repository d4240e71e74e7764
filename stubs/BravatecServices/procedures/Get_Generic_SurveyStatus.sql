-- The surveys assigned to a user with their status; DisplayType picks one display type, Exclude_DisplayType (id list) leaves some out,
-- LatestAssign 1 keeps only the latest assignment of each survey.
SELECT s.SurveyId, a.SurveyAssignId, s.Title, s.Description, a.Status, CAST(s.Active AS TEXT) AS Active, s.Display_Type,
	s.Pathway_Group_Id, a.Percentage_Complete, a.CreateDate, s.LiveStartDate, s.LiveEndDate
FROM Generic_SurveyAssign a
JOIN Generic_Survey s ON s.SurveyId = a.SurveyId
WHERE a.MultiUserId = @MultiUserId
	AND (@SurveyId IS NULL OR s.SurveyId = @SurveyId)
	AND (@DisplayType IS NULL OR s.Display_Type = @DisplayType)
	AND (@Exclude_DisplayType IS NULL OR s.Display_Type NOT IN (SELECT value FROM json_each(@Exclude_DisplayType)))
	AND (coalesce(@LatestAssign, 0) = 0 OR a.SurveyAssignId = (
		SELECT max(a2.SurveyAssignId) FROM Generic_SurveyAssign a2 WHERE a2.SurveyId = a.SurveyId AND a2.MultiUserId = a.MultiUserId))
ORDER BY a.SurveyAssignId;
