/*
 * Saves and loads skeleton sizes for users, with body, width, arm and leg scale factors that each
 * default to 1. It also tracks the user whose body scale is current and a list of current body
 * ratios. The body scale region registers avatar body scalers and reports whether measurements
 * exist, are available for a user, or require instructions.
 */
using System.Collections.Generic;

namespace LorbeRel
{
	public interface IUserSizeManager
    {
		long CurrentBodyScaleUserId { get; set; }
		bool isSameUser(long userId);
		void saveScaledSkeletonSize(long userId, SkeletonSize size, float bodyScale = 1.0f, float bodywidthScale = 1.0f, float armScale = 1.0f, float legScale = 1.0f);
		SkeletonSize loadSkeletonSize(float bodyScale = 1.0f, float bodywidthScale = 1.0f, float armScale = 1.0f, float legScale = 1.0f);
		void Clear();

		List<float> CurrentBodyRatio { get; }
		void AddCurrentBodyRatio(float value);


		#region Body Scale Instruction

		void AddBodyScaler(AvatarBodyScaler scaler);
		void RemoveBodyScaler (AvatarBodyScaler scaler);
		bool HasBodyScalers();
		bool MeasureAvailable(long userId);


		bool BodyScaleMeasurementExist();
		bool BodyScaleInstructionRequired();
		List<float> InsertBodyScaleAndGetMinimium(long userId, List<float> bodyRatio);
		void ResetBodyScaleMeasurement();
		#endregion
    }
}
