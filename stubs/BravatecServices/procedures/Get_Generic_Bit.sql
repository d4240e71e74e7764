-- On/off configuration flags.
SELECT Id, Parent_Id, Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Value
FROM Generic_Bit
WHERE (@Id IS NULL OR Id = @Id)
	AND (@Parent_Id IS NULL OR Parent_Id = @Parent_Id)
	AND (@Generic_Configuration_Table_Id IS NULL OR Generic_Configuration_Table_Id = @Generic_Configuration_Table_Id)
	AND (@Generic_Configuration_Key_Id IS NULL OR Generic_Configuration_Key_Id = @Generic_Configuration_Key_Id)
ORDER BY Id;
