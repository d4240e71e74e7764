-- A user's sign-offs.
SELECT AuthorisationAssignId, AuthorisationId, AuthorisationGroupId, MultiUserId, ManagerMultiUserId, AuthorisationDescription,
	AuthorisationGroup, GroupDisplayOrder, AuthDisplayOrder, AllowComments, AuthorisedById, AuthorisedDate, SelfAuthDate,
	AuthoriserFirstname, AuthoriserSurname, CommentDate, Commentor, Comments, EmployeeComments, Firstname, Surname, NA, ShowNAOption
FROM AuthorisationsAssign_View
WHERE MultiUserId = @MultiUserId
ORDER BY GroupDisplayOrder, AuthDisplayOrder;
