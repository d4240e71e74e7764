-- Notes of records of a configuration table: by id, by parent ids, or (table 117) by the users whose booking requests they belong to;
-- oldest first (the app takes the last as the latest).
SELECT n.Id, n.Parent_Id, n.Table_Id, n.Note, n.Amend_Id, n.Amend_Date
FROM Generic_Notes n
WHERE (@Id IS NULL OR n.Id = @Id)
	AND (@Generic_Configuration_Table_Id IS NULL OR n.Table_Id = @Generic_Configuration_Table_Id)
	AND (@Parent_Id IS NULL OR n.Parent_Id = @Parent_Id)
	AND (@Parent_Id_List IS NULL OR n.Parent_Id IN (SELECT value FROM json_each(@Parent_Id_List)))
	AND (@Parent_Object_User_Id_List IS NULL OR n.Amend_Id IN (SELECT json_extract(value, '$.Object_Id') FROM json_each(@Parent_Object_User_Id_List)))
ORDER BY n.Amend_Date, n.Id;
