-- The event types of an organisation.
-- json: RegisterInterest
SELECT EventCourseNamesId, MultiId, Description, DisplayOrder, ExternalReference, CourseType, What_To_Expect,
	CASE WHEN RegisterInterest = 1 THEN 'true' ELSE 'false' END AS RegisterInterest
FROM EventCourseNames
WHERE MultiId = @MultiId AND (@Active IS NULL OR Active = @Active)
ORDER BY DisplayOrder, Description;
