-- Logs what a user did in the app (menu taps and the like).
INSERT INTO Activity_Log (User_Id, User_Type_Id, Activity_Id, Description, Create_Date)
VALUES (@User_Id, @User_Type_Id, @Activity_Id, @Description, @Now);
SELECT last_insert_rowid() AS Id;
