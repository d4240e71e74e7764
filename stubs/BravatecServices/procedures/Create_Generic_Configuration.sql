-- Adds a configuration row (a user's bio: table 2, key 221; a profile picture upload: table 2, key 167); returns its id.
INSERT INTO Generic_Configuration (Parent_Id, Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Value, Description, ReferenceId,
	Create_Id, Create_Date, Amend_Id, Amend_Date)
VALUES (@Parent_Id, @Generic_Configuration_Table_Id, @Generic_Configuration_Key_Id, @Value, @Description, coalesce(@ReferenceId, 0),
	coalesce(@Create_Id, 0), @Now, coalesce(@Create_Id, 0), @Now);
SELECT last_insert_rowid() AS NewId;
