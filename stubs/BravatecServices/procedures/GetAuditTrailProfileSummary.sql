-- The changes made to a user's profile (site, position...), latest first.
SELECT a.Id, a.ColumnName, a.OldValue, a.NewValue, a.OldDescription, a.NewDescription, a.ChangeDate
FROM Profile_Audit_Trail a
JOIN MultiUsers mu ON mu.MultiUserId = a.MultiUserId AND mu.MultiId = @MultiId
WHERE a.MultiUserId = @MultiUserId
ORDER BY a.ChangeDate DESC, a.Id DESC;
