/*
 * A skill trainer with one method, skill, taking a gold usage limit as a double.
 */
namespace TorleLix.Common;

public interface ISkillTrainer {
	void skill(double maxGoldUsage);
}
