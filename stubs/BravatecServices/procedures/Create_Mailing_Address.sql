-- Adds (or, with an Id, updates) a mailing address and subscribes it to the lists that take new addresses.
INSERT INTO Mailing_Addresses (Id, Address, Firstname, Surname, Amend_Id, Amend_Date)
VALUES (@Id, trim(@Address), @Firstname, @Surname, @Amend_Id, @Now)
ON CONFLICT DO UPDATE SET Address = excluded.Address, Firstname = excluded.Firstname, Surname = excluded.Surname,
	Amend_Id = excluded.Amend_Id, Amend_Date = excluded.Amend_Date;
INSERT INTO Mailing_List_Members (Mailing_List_Id, Mailing_Address_Id, Status)
SELECT l.Id, a.Id, 1
FROM Mailing_Lists l, Mailing_Addresses a
WHERE l.Auto_Subscribe = 1 AND a.Address = trim(@Address)
ON CONFLICT DO UPDATE SET Status = 1;
SELECT Id FROM Mailing_Addresses WHERE Address = trim(@Address);
