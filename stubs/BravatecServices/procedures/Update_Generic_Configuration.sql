-- Changes the value of a configuration row (a user's bio); returns how many rows changed.
UPDATE Generic_Configuration SET Value = @Value, Amend_Id = coalesce(@Amend_Id, 0), Amend_Date = @Now
WHERE Id = @Id AND (@Parent_Id IS NULL OR Parent_Id = @Parent_Id);
SELECT changes() AS Value;
