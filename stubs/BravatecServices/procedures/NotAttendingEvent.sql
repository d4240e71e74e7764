-- The user cancels their booking (or says they cannot attend), with the reason.
UPDATE EventBookings SET AttendanceConfirmed = 0, CancelledDate = @Now, NotAttendingReason = @Reason
WHERE EventCourseId = @EventCourseId AND MultiUserId = @MultiUserId;
SELECT EventBookingId FROM EventBookings WHERE EventCourseId = @EventCourseId AND MultiUserId = @MultiUserId;
