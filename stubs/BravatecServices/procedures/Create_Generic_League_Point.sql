-- Gives points (a negative Value takes them away); the new point's id.
INSERT INTO Generic_League_Point (MultiId, Parent_Id, Generic_Configuration_Table_Id, Value, Notes, Create_Id, Create_Date)
VALUES (@MultiId, @Parent_Id, @Generic_Configuration_Table_Id, CAST(@Value AS INTEGER), @Notes, @Create_Id, @Now);
SELECT last_insert_rowid() AS Id;
