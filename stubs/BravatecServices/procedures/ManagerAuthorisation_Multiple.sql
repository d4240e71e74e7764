-- reply: value
-- A manager signs off (or with Unauthorise takes back) several checklist items at once (AuthorisationAssignIds: id list).
UPDATE Authorisation_Assigns
SET AuthorisedById = CASE WHEN coalesce(@Unauthorise, 0) = 1 THEN NULL ELSE @ManagerMultiUserId END,
	AuthorisedDate = CASE WHEN coalesce(@Unauthorise, 0) = 1 THEN NULL ELSE @Now END
WHERE AuthorisationAssignId IN (SELECT value FROM json_each(coalesce(@AuthorisationAssignIds, '[]'))) AND MultiUserId <> @ManagerMultiUserId;
SELECT 'Success';
