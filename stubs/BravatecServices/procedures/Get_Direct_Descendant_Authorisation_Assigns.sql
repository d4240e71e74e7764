-- The sign-offs of the users below a manager: those at the sites the manager manages and at the sites below them
-- (Levels deep) that have no manager of their own.
WITH RECURSIVE managed(SiteId, Level) AS (
	SELECT SiteId, 1 FROM Sites WHERE Manager_MultiUserId = @MultiUserId
	UNION
	SELECT s.SiteId, m.Level + 1 FROM Sites s JOIN managed m ON s.Parent_SiteId = m.SiteId
	WHERE (s.Manager_MultiUserId IS NULL OR s.Manager_MultiUserId = @MultiUserId) AND m.Level < coalesce(@Levels, 99)
)
SELECT v.AuthorisationAssignId, v.AuthorisationId, v.AuthorisationGroupId, v.MultiUserId, v.ManagerMultiUserId, v.AuthorisationDescription,
	v.AuthorisationGroup, v.GroupDisplayOrder, v.AuthDisplayOrder, v.AllowComments, v.AuthorisedById, v.AuthorisedDate, v.SelfAuthDate,
	v.AuthoriserFirstname, v.AuthoriserSurname, v.CommentDate, v.Commentor, v.Comments, v.EmployeeComments, v.Firstname, v.Surname, v.NA, v.ShowNAOption
FROM AuthorisationsAssign_View v
JOIN MultiUsers mu ON mu.MultiUserId = v.MultiUserId
WHERE mu.SiteId IN (SELECT SiteId FROM managed) AND mu.MultiUserId <> @MultiUserId AND mu.Active = 1
ORDER BY v.Surname, v.Firstname, v.GroupDisplayOrder, v.AuthDisplayOrder;
