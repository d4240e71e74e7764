-- The video meetings any of the given users (Object_Id, Type_Id) created or is invited to, with the creator's name.
SELECT m.Start_Date, m.End_Date, m.Id, m.Created_By_Id, m.Cancelled, m.Cancelled_Date, m.External_Id, m.Title, m.External_Url,
	c.Firstname || ' ' || c.Surname AS Created_By
FROM Meetings m
LEFT JOIN MultiUsers c ON c.MultiUserId = m.Created_By_Id
WHERE (@Id IS NULL OR m.Id = @Id)
	AND (@User_List IS NULL
		OR m.Created_By_Id IN (SELECT json_extract(value, '$.Object_Id') FROM json_each(@User_List) WHERE json_extract(value, '$.Type_Id') = 2)
		OR EXISTS (SELECT 1 FROM Meeting_Users u JOIN json_each(@User_List) l
			ON u.Object_Id = json_extract(l.value, '$.Object_Id') AND u.Type_Id = json_extract(l.value, '$.Type_Id') WHERE u.Meeting_Id = m.Id))
ORDER BY m.Start_Date;
