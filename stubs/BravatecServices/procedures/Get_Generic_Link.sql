-- Links between two records of configuration tables, filtered by whichever parameters are given.
SELECT Id, Object_Id, Object_Generic_Configuration_Table_Id, Link_Id, Link_Generic_Configuration_Table_Id,
	Generic_Configuration_Key_Id, Link_Description, Link_Additional, Create_Id, Create_Date, Amend_Id
FROM Generic_Link
WHERE (@Id IS NULL OR Id = @Id)
	AND (@Object_Id IS NULL OR Object_Id = @Object_Id)
	AND (@Object_Generic_Configuration_Table_Id IS NULL OR Object_Generic_Configuration_Table_Id = @Object_Generic_Configuration_Table_Id)
	AND (@Generic_Configuration_Key_Id IS NULL OR Generic_Configuration_Key_Id = @Generic_Configuration_Key_Id)
	AND (@Link_Generic_Configuration_Table_Id IS NULL OR Link_Generic_Configuration_Table_Id = @Link_Generic_Configuration_Table_Id)
	AND (@Link_Id IS NULL OR Link_Id = @Link_Id)
	AND (@Object_Id_List IS NULL OR Object_Id IN (SELECT value FROM json_each(@Object_Id_List)))
	AND (@Link_Id_List IS NULL OR Link_Id IN (SELECT value FROM json_each(@Link_Id_List)))
ORDER BY Id;
