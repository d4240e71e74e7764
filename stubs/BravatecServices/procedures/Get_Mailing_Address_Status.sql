-- The mailing lists of an organisation, with Status 1 where the address is subscribed.
SELECT l.Id, l.Description,
	coalesce((SELECT mlm.Status
		FROM Mailing_Addresses a
		JOIN Mailing_List_Members mlm ON mlm.Mailing_Address_Id = a.Id AND mlm.Mailing_List_Id = l.Id
		WHERE a.Address = @Address), 0) AS Status
FROM Mailing_Lists l
WHERE l.MultiId = @MultiId
ORDER BY l.Id;
