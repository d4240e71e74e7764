-- Creates a booking (EventBookingId 0) or rewrites the given one; answers its id.
UPDATE EventBookings SET EventCourseId = @EventCourseId, MultiUserId = @MultiUserId, Attended = @Attended, Passed = @Passed, Failed = @Failed,
	BookingDate = @BookingDate, CreateId = @CreateId, CreateDate = @CreateDate, AttendanceConfirmed = @AttendanceConfirmed,
	CertificateIssued = @CertificateIssued, CancelledDate = @CancelledDate, ExternalReference = @ExternalReference, NotAttendingReason = @NotAttendingReason
WHERE EventBookingId = @EventBookingId AND @EventBookingId <> 0;
INSERT INTO EventBookings (EventCourseId, MultiUserId, Attended, Passed, Failed, BookingDate, CreateId, CreateDate, AttendanceConfirmed,
	CertificateIssued, CancelledDate, ExternalReference, NotAttendingReason)
SELECT @EventCourseId, @MultiUserId, @Attended, @Passed, @Failed, COALESCE(@BookingDate, @Now), @CreateId, COALESCE(@CreateDate, @Now), @AttendanceConfirmed,
	@CertificateIssued, @CancelledDate, @ExternalReference, @NotAttendingReason
WHERE COALESCE(@EventBookingId, 0) = 0;
SELECT CASE WHEN COALESCE(@EventBookingId, 0) = 0 THEN last_insert_rowid() ELSE @EventBookingId END AS EventBookingId;
