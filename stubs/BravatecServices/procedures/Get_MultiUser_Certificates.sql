-- The certificates of the users listed: each course passed (ProductId, with its custom course) and each event passed (EventCourseId).
SELECT r.MultiUserId, r.ProductId, p.CustomCourseId, 0 AS FakedPass, 0 AS CertId, 0 AS EventCourseId, r.Last_Accessed AS PassDate
FROM Course_Results r
JOIN Products p ON p.ProductId = r.ProductId
WHERE r.Status = 'Passed' AND r.MultiUserId IN (SELECT value FROM json_each(@MultiUserId_Idlist))
UNION ALL
SELECT b.MultiUserId, 0, 0, 0, b.EventBookingId, b.EventCourseId, COALESCE(ec.EventEndDate, ec.EventDate, b.BookingDate)
FROM EventBookings b
JOIN EventCourses ec ON ec.EventCourseId = b.EventCourseId
WHERE b.Passed = 1 AND b.CancelledDate IS NULL AND b.MultiUserId IN (SELECT value FROM json_each(@MultiUserId_Idlist))
ORDER BY 1, 7 DESC;
