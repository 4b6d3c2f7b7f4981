/*
 * Checks undo and redo on field 1 of field set 3. Steps are added on the object returned by the
 * indexer but walked through the container's GoBack and GoForward, so the test relies on both
 * reaching the same history.
 */
using CaltaRix.Models;
using Xunit;

namespace CaltaRix.Tests
{
    // FieldStep 的构造需要 Point[]，这里只用 null 步骤检查撤销/重做的位置
    public class FieldSetStepsTests
    {
        [Fact]
        public void UndoRedoWalksOneFieldAndNewEditDropsRedo()
        {
            FieldSetStepsInfos infos = new FieldSetStepsInfos();
            FieldSetSteps steps = infos[3];
            Assert.False(steps.CanGoBack(1));
            Assert.False(steps.IsExistSteps(1));

            steps.AddStep(1, null);
            steps.AddStep(1, null);
            Assert.False(steps.CanGoForward(1));
            infos.GoBack(3, 1);
            infos.GoBack(3, 1);
            Assert.False(steps.CanGoBack(1));
            Assert.True(steps.CanGoForward(1));

            infos.GoForward(3, 1);
            // After one redo this add leaves two steps and nothing to redo, so two undos again
            // reach the start.
            steps.AddStep(1, null);
            Assert.False(steps.CanGoForward(1));
            infos.GoBack(3, 1);
            infos.GoBack(3, 1);
            Assert.False(steps.CanGoBack(1));

            Assert.True(steps.IsExistSteps(1));
            Assert.False(steps.IsExistSteps(0));
            Assert.False(infos[2].IsExistSteps(1));
        }
    }
}
