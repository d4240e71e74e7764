-- The active event courses (types) of the user's organisation; FutureOnly 1: only those with an active event still to come.
-- json: RegisterInterest
SELECT n.EventCourseNamesId, n.MultiId, n.Description, n.DisplayOrder, n.ExternalReference, n.CourseType, n.What_To_Expect,
	CASE WHEN n.RegisterInterest = 1 THEN 'true' ELSE 'false' END AS RegisterInterest
FROM MultiUsers mu
JOIN EventCourseNames n ON n.MultiId = mu.MultiId AND n.Active = 1
WHERE mu.MultiUserId = @MultiUserId
	AND (coalesce(@FutureOnly, 0) = 0 OR EXISTS (SELECT 1 FROM EventCourses ec
		WHERE ec.EventCourseNamesId = n.EventCourseNamesId AND ec.Active = 1 AND ec.EventDate > @Now))
ORDER BY n.DisplayOrder, n.Description;
