-- Sets an on/off flag of a record (Id NULL: the record's flag for the table and key, added if it is not there yet); answers its Id.
-- Table 17 key 1477 on a meeting: the meeting is cancelled.
UPDATE Generic_Bit SET Value = @Value
WHERE Id = COALESCE(@Id, (SELECT b.Id FROM Generic_Bit b WHERE b.Parent_Id = @Parent_Id AND b.Generic_Configuration_Table_Id = @Generic_Configuration_Table_Id AND b.Generic_Configuration_Key_Id = @Generic_Configuration_Key_Id));
INSERT INTO Generic_Bit (Parent_Id, Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Value)
SELECT @Parent_Id, @Generic_Configuration_Table_Id, @Generic_Configuration_Key_Id, @Value
WHERE changes() = 0;
UPDATE Meetings SET Cancelled = @Value, Cancelled_Date = CASE WHEN @Value = 1 THEN @Now END
WHERE Id = @Parent_Id AND @Generic_Configuration_Table_Id = 17 AND @Generic_Configuration_Key_Id = 1477;
SELECT Id FROM Generic_Bit WHERE Parent_Id = @Parent_Id AND Generic_Configuration_Table_Id = @Generic_Configuration_Table_Id AND Generic_Configuration_Key_Id = @Generic_Configuration_Key_Id;
