-- The manager withdraws an approval: the booking is cancelled and the request marked declined.
UPDATE EventBookings SET AttendanceConfirmed = 0, CancelledDate = @Now WHERE EventBookingId = @EventBookingID;
UPDATE EventBookingPending SET ManagerApprovedDate = NULL, ManagerRejectedDate = @Now
WHERE ManagerMultiUserId = @ManagerMultiUSerId
	AND (EventCourseId, MultiUserId) IN (SELECT EventCourseId, MultiUserId FROM EventBookings WHERE EventBookingId = @EventBookingID);
SELECT changes() AS Updated;
