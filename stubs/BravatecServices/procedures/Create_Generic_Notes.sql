-- A note on a record of a configuration table (117: a booking request's additional needs).
INSERT INTO Generic_Notes (Parent_Id, Table_Id, Note, Amend_Id, Amend_Date) VALUES (@Parent_Id, @Table_Id, @Note, COALESCE(@Amend_Id, 0), @Now);
SELECT last_insert_rowid() AS Id;
