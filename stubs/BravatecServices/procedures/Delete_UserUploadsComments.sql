-- Takes a comment off its post; returns its id (no row when there was no such comment).
UPDATE User_Upload_Comments SET Active = 0, Amend_Date = @Now WHERE Id = @Id AND Active = 1;
SELECT @Id AS Id WHERE changes() = 1;
