-- The event-trainer record of a user, when the user is a trainer of the organisation.
SELECT EventTrainerId, MultiId, Name, Address1, Address2, Address3, Town, County, Postcode, Mobile, eMail, Active, MultiUserid
FROM EventTrainers
WHERE MultiId = @MultiId AND MultiUserid = @MultiUserId AND Active = 1;
