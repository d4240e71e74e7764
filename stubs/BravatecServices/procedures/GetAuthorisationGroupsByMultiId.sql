-- The sign-off groups of an organisation; Expired 0 leaves expired groups out.
SELECT AuthorisationGroupId, ParentGroupId, Description, DisplayOrder, Expired, GroupGUID, ChildGUID
FROM Authorisation_Groups
WHERE MultiId = @MultiId AND (coalesce(@Expired, 1) = 1 OR Expired = 0)
ORDER BY DisplayOrder, AuthorisationGroupId;
