-- reply: object
-- Creates a video meeting (Id NULL) with a room of its own, or rewrites the given one, and invites the users of User_List (Object_Id, Type_Id): in Meeting_Users and as the meeting's links to them.
UPDATE Meetings SET Title = @Title, Start_Date = @Start_Date, End_Date = @End_Date WHERE Id = @Id;
INSERT INTO Meetings (Title, Start_Date, End_Date, Created_By_Id) SELECT @Title, @Start_Date, @End_Date, @Amend_Id WHERE @Id IS NULL;
UPDATE Meetings SET External_Id = Id, External_Url = 'https://whereby.example/meeting-' || Id WHERE @Id IS NULL AND Id = last_insert_rowid();
DELETE FROM Meeting_Users WHERE Meeting_Id = COALESCE(@Id, (SELECT MAX(Id) FROM Meetings));
INSERT INTO Meeting_Users (Meeting_Id, Object_Id, Type_Id)
SELECT DISTINCT COALESCE(@Id, (SELECT MAX(Id) FROM Meetings)), json_extract(value, '$.Object_Id'), json_extract(value, '$.Type_Id') FROM json_each(@User_List);
-- The app reads the invitees back as links of the meeting (table 17, key 1475) to users (table 2).
DELETE FROM Generic_Link WHERE Object_Id = COALESCE(@Id, (SELECT MAX(Id) FROM Meetings)) AND Object_Generic_Configuration_Table_Id = 17 AND Generic_Configuration_Key_Id = 1475;
INSERT INTO Generic_Link (Object_Id, Object_Generic_Configuration_Table_Id, Link_Id, Link_Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Create_Id, Create_Date)
SELECT DISTINCT COALESCE(@Id, (SELECT MAX(Id) FROM Meetings)), 17, json_extract(value, '$.Object_Id'), 2, 1475, @Amend_Id, @Now
FROM json_each(@User_List) WHERE json_extract(value, '$.Type_Id') = 2;
SELECT CASE WHEN @Id IS NULL OR EXISTS (SELECT 1 FROM Meetings WHERE Id = @Id) THEN 0 ELSE -1 END AS ReturnValue,
	COALESCE(@Id, (SELECT MAX(Id) FROM Meetings)) AS Id;
