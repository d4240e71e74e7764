-- The event courses (types) a user has passed at an event.
SELECT DISTINCT ec.EventCourseNamesId
FROM EventBookings b
JOIN EventCourses ec ON ec.EventCourseId = b.EventCourseId
WHERE b.MultiUserId = @MultiUserId AND b.Passed = 1 AND b.CancelledDate IS NULL
ORDER BY ec.EventCourseNamesId;
