-- Points given, filtered by whichever parameters are given; with Earner (a list of {Object_Id, Type_Id}) one row per
-- point and earner in the list (MultiUserId: the earning user). Parent_Information: the reward or prize it was for.
SELECT p.Id, p.Parent_Id, p.Generic_Configuration_Table_Id, p.MultiId,
	CASE WHEN e.Generic_Configuration_Table_Id = 2 THEN e.Parent_Id
		ELSE (SELECT u.Parent_Id FROM Generic_League_Point_Earner u WHERE u.Point_Id = p.Id AND u.Generic_Configuration_Table_Id = 2 ORDER BY u.Id LIMIT 1) END AS MultiUserId,
	p.Value, p.Notes,
	CASE WHEN p.Generic_Configuration_Table_Id = 17 THEN (SELECT c.Value FROM Generic_Configuration c WHERE c.Id = p.Parent_Id) ELSE p.Notes END AS Parent_Information,
	p.Create_Id, p.Create_Date
FROM Generic_League_Point p
LEFT JOIN Generic_League_Point_Earner e ON e.Point_Id = p.Id
	AND @Earner IS NOT NULL
	AND EXISTS (SELECT 1 FROM json_each(@Earner) j WHERE json_extract(j.value, '$.Object_Id') = e.Parent_Id
		AND json_extract(j.value, '$.Type_Id') = e.Generic_Configuration_Table_Id)
WHERE (@Id IS NULL OR p.Id = @Id)
	AND (@MultiId IS NULL OR p.MultiId = @MultiId)
	AND (@Parent_Id IS NULL OR p.Parent_Id = @Parent_Id)
	AND (@Generic_Configuration_Table_Id IS NULL OR p.Generic_Configuration_Table_Id = @Generic_Configuration_Table_Id)
	AND (@Create_Id IS NULL OR p.Create_Id = @Create_Id)
	AND (@Earner IS NULL OR e.Id IS NOT NULL)
ORDER BY p.Create_Date DESC, p.Id DESC;
