-- Active products whose title or description contains the search text (all when it is empty), or one product.
SELECT p.ProductId, p.CustomCourseId, p.Title, p.Description, p.Colour,
	@BaseUrl || '/blob/products/' || p.Icon_File AS IconUrl,
	@BaseUrl || '/blob/products/' || p.Image_File AS ImageUrl,
	p.HTML5Live, p.Active, p.ScormLaunchUrl, p.Category
FROM Products p
WHERE p.Active = 1
	AND (@ProductId IS NULL OR p.ProductId = @ProductId)
	AND (@Search IS NULL OR p.Title LIKE '%' || @Search || '%' OR p.Description LIKE '%' || @Search || '%')
ORDER BY p.Description;
