-- Records who earns a point (table 2: a user, table 50: a site); the new row's id.
INSERT INTO Generic_League_Point_Earner (Point_Id, Parent_Id, Generic_Configuration_Table_Id, Create_Id, Create_Date)
VALUES (@Point_Id, @Parent_Id, @Generic_Configuration_Table_Id, @Create_Id, @Now);
SELECT last_insert_rowid() AS Id;
