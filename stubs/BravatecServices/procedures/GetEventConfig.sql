-- The event courses the user's organisation expects its people to attend (0 for a site, position or division: any),
-- those set for one user only when they are the user's.
SELECT c.EventConfigId, c.MultiId, c.EventCourseNameId, coalesce(c.PositionId, 0) AS PositionId, coalesce(c.DivisionId, 0) AS DivisionId,
	coalesce(c.SiteId, 0) AS SiteId, c.MultiUserId, c.PrereqCourseNameId, c.CompletionOrder, c.AlternativeCourseNameId, c.Description, c.Region
FROM MultiUsers mu
JOIN EventConfig c ON c.MultiId = mu.MultiId AND (c.MultiUserId IS NULL OR c.MultiUserId = mu.MultiUserId)
WHERE mu.MultiUserId = @MultiUserId
ORDER BY c.CompletionOrder, c.EventConfigId;
