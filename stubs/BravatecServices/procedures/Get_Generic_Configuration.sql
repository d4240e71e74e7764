-- Generic configuration rows, filtered by whichever parameters are given.
SELECT Create_Date, Amend_Date, Id, Parent_Id, Generic_Configuration_Table_Id, Generic_Configuration_Key_Id,
	Create_Id, Amend_Id, ReferenceId, Value, Description
FROM Generic_Configuration
WHERE (@Id IS NULL OR Id = @Id)
	AND (@Generic_Configuration_Table_Id IS NULL OR Generic_Configuration_Table_Id = @Generic_Configuration_Table_Id)
	AND (@Generic_Configuration_Key_Id IS NULL OR Generic_Configuration_Key_Id = @Generic_Configuration_Key_Id)
	AND (@Parent_Id IS NULL OR Parent_Id = @Parent_Id)
	AND (@Parent_Id_List IS NULL OR Parent_Id IN (SELECT value FROM json_each(@Parent_Id_List)))
	AND (@Key_Id_List IS NULL OR Generic_Configuration_Key_Id IN (SELECT value FROM json_each(@Key_Id_List)))
	AND (@Value IS NULL OR Value = @Value)
ORDER BY Id;
