-- One single (individual, no organisation) user; the password stays on the server.
SELECT SingleId, UserId, Title, Firstname, Initials, MiddleName, Surname, Address1, Address2, Address3, Town, County,
	Postcode, TelephoneDay, TelephoneEvening, Mobile, Email, MPS, TPS, EPS, SMSPS, FPS, UserName, SourceId, LastLogin,
	ReminderQuestion, ReminderAnswer, FailedLoginCount, LockoutDateTime, Active, CreateId, CreateDate, AmendId, AmendDate
FROM Singles
WHERE SingleId = @SingleId;
