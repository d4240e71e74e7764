-- Creates a booking request (Id 0) or records the manager's answer on it; answers its id.
UPDATE EventBookingPending SET ManagerMultiUserId = COALESCE(@ManagerMultiUserId, ManagerMultiUserId),
	ManagerApprovedDate = @ManagerApprovedDate, ManagerRejectedDate = @ManagerRejectedDate
WHERE Id = @Id AND @Id <> 0;
INSERT INTO EventBookingPending (EventCourseId, MultiUserId, ManagerMultiUserId, CreateDate, ManagerApprovedDate, ManagerRejectedDate)
SELECT @EventCourseId, @MultiUserId, @ManagerMultiUserId, @Now, @ManagerApprovedDate, @ManagerRejectedDate
WHERE COALESCE(@Id, 0) = 0;
SELECT CASE WHEN COALESCE(@Id, 0) = 0 THEN last_insert_rowid() ELSE @Id END AS Id;
