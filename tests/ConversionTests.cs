/*
 * Checks that flipping a copy of a translated, rotated matrix in place equals ToRightHanded on the
 * original, and that CalculateProjMatrix puts the expected X and Y scales on the diagonal, to five
 * decimals.
 */
using Calrinia.Stream.Utils;
using UnityEngine;
using Xunit;

namespace Calrinia.Tests
{
    public class ConversionTests
    {
        [Fact]
        public void Matrices_keep_their_layout_and_the_projection_its_field_of_view()
        {
            var m = Matrix4x4.TRS(new Vector3(1, 2, 3), Quaternion.Euler(0, 90, 0), Vector3.one);
            var flipped = m;
            Conversion.FlipHandedness(ref flipped);
            Assert.Equal(flipped, m.ToRightHanded());

            // 90 degrees vertical at aspect 2: cot(45°) = 1 on Y, 1 / 2 on X.
            var projection = Conversion.CalculateProjMatrix(90, 2, 0.1f, 100);
            Assert.Equal(0.5f, projection.M00, 5);
            Assert.Equal(1f, projection.M11, 5);
        }
    }
}
