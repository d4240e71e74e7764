-- Registers a user in an organisation; the user can then sign in with that user name and password.
-- Answers [{"Column1":"<MultiUserId>"}] (the id as text, as the app cuts it out of the reply).
INSERT INTO MultiUsers (MultiUserId, MultiId, Firstname, Surname, Email, UserName, Password, Active, StartDate, CreateId, CreateDate)
VALUES (@MultiUserId, @MultiId, trim(@Firstname), trim(@Surname), trim(@UserName), trim(@UserName), @Password, coalesce(@Active, 1),
	@StartDate, @CreateId, @Now);
SELECT CAST(last_insert_rowid() AS TEXT) AS Column1;
