-- Whole-number configuration values: by id, or of the parents listed, in one table, under one key.
SELECT Id, Parent_Id, Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Value, Create_Id, Create_Date, Amend_Id, Amend_Date
FROM Generic_Int
WHERE (@Id IS NULL OR Id = @Id)
	AND (@Parent_IdList IS NULL OR Parent_Id IN (SELECT value FROM json_each(@Parent_IdList)))
	AND (@Generic_Configuration_Table_Id IS NULL OR Generic_Configuration_Table_Id = @Generic_Configuration_Table_Id)
	AND (@Generic_Configuration_Key_Id IS NULL OR Generic_Configuration_Key_Id = @Generic_Configuration_Key_Id)
ORDER BY Id;
