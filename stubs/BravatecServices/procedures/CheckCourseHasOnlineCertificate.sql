-- Whether a course (or custom course) issues its certificate online.
SELECT COALESCE(MAX(Online_Certificate), 0) AS HasOnlineCertificate
FROM Products
WHERE (COALESCE(@ProductId, 0) <> 0 AND ProductId = @ProductId) OR (COALESCE(@ProductId, 0) = 0 AND COALESCE(@CustomCourseId, 0) <> 0 AND CustomCourseId = @CustomCourseId);
