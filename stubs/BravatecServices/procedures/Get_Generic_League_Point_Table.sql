-- Miles totals: per user (table 2) or per site (table 50) of an organisation, from the points they earn; a user whose
-- position gives rewards of its own (table 43, key 1096) pays the gifts they give (table 47) out of their own Miles.
-- Year -1 counts every year; Exclude_Negative_Points leaves out prizes redeemed and gifts paid.
-- Quiz scores are points of a round (table 118) earned by the player (table 2) and their team (table 17); Point_Parent
-- (a list of {Object_Id, Type_Id}) keeps only the points given for those records (the rounds of a quiz).
WITH Moves AS (
	SELECT e.Parent_Id, e.Generic_Configuration_Table_Id AS Table_Id, p.Value, p.Create_Date, p.MultiId,
		p.Parent_Id AS Point_Parent_Id, p.Generic_Configuration_Table_Id AS Point_Table_Id
	FROM Generic_League_Point_Earner e
	JOIN Generic_League_Point p ON p.Id = e.Point_Id
	UNION ALL
	SELECT p.Create_Id, 2, -p.Value, p.Create_Date, p.MultiId, p.Parent_Id, p.Generic_Configuration_Table_Id
	FROM Generic_League_Point p
	JOIN MultiUsers mu ON mu.MultiUserId = p.Create_Id
	WHERE p.Generic_Configuration_Table_Id = 47
		AND EXISTS (SELECT 1 FROM Generic_Link l WHERE l.Object_Id = mu.PositionId AND l.Object_Generic_Configuration_Table_Id = 43
			AND l.Generic_Configuration_Key_Id = 1096)
),
Totals AS (
	SELECT Parent_Id, Table_Id, SUM(Value) AS Total_Points, AVG(Value) AS AvgPoints
	FROM Moves
	WHERE Table_Id = @Generic_Configuration_Table_Id
		AND (@MultiId IS NULL OR MultiId = @MultiId)
		AND (@Year IS NULL OR @Year = -1 OR CAST(substr(Create_Date, 1, 4) AS INTEGER) = @Year)
		AND (IFNULL(@Exclude_Negative_Points, 0) = 0 OR Value > 0)
		AND (@Point_Parent IS NULL OR EXISTS (SELECT 1 FROM json_each(@Point_Parent) j
			WHERE json_extract(j.value, '$.Object_Id') = Point_Parent_Id AND json_extract(j.value, '$.Type_Id') = Point_Table_Id))
	GROUP BY Parent_Id, Table_Id
),
Ranked AS (
	SELECT t.*, RANK() OVER (ORDER BY t.Total_Points DESC) AS RankOrder
	FROM Totals t
)
SELECT r.Parent_Id, r.Total_Points, r.AvgPoints, CAST(r.RankOrder AS TEXT) AS RankOrder, r.Table_Id AS Generic_Configuration_Table_Id,
	CASE WHEN r.Table_Id = 50 THEN s.Description WHEN r.Table_Id = 17 THEN t.Value ELSE us.Description END AS Site_Name,
	'Miles' AS PointsType, mu.Firstname, mu.Surname,
	CASE WHEN r.Table_Id = 2 THEN mu.Firstname || ' ' || mu.Surname END AS FullName
FROM Ranked r
LEFT JOIN MultiUsers mu ON r.Table_Id = 2 AND mu.MultiUserId = r.Parent_Id
LEFT JOIN Sites us ON us.SiteId = mu.SiteId
LEFT JOIN Sites s ON r.Table_Id = 50 AND s.SiteId = r.Parent_Id
LEFT JOIN Generic_Configuration t ON r.Table_Id = 17 AND t.Id = r.Parent_Id
WHERE @Parent_Id IS NULL OR r.Parent_Id = @Parent_Id
ORDER BY r.RankOrder, r.Parent_Id;
