namespace Aleator.Core.Helpers
{
    using System;

    /// <summary>
    /// Draws evenly from Alpha to Beta.
    /// </summary>
    public class ContinuousUniformDistribution
    {
        public double Alpha { get; set; }
        public double Beta { get; set; } = 1.0;

        public double NextDouble()
        {
            return Alpha + (Beta - Alpha) * Session.RndGenerator.NextDouble();
        }
    }

    /// <summary>
    /// Draws whole numbers evenly from Alpha to Beta, both included.
    /// </summary>
    public class DiscreteUniformDistribution
    {
        public int Alpha { get; set; }
        public int Beta { get; set; } = 1;

        public double NextDouble()
        {
            return Session.RndGenerator.Next(Alpha, Beta + 1);
        }
    }

    /// <summary>
    /// Draws from a normal distribution with mean Mu and standard deviation Sigma.
    /// </summary>
    public class NormalDistribution
    {
        public double Mu { get; set; }
        public double Sigma { get; set; } = 1.0;

        public double NextDouble()
        {
            // Box-Muller; 1 - NextDouble() keeps the logarithm's argument above 0.
            double radius = Math.Sqrt(-2.0 * Math.Log(1.0 - Session.RndGenerator.NextDouble()));
            return Mu + Sigma * radius * Math.Cos(2.0 * Math.PI * Session.RndGenerator.NextDouble());
        }
    }

    /// <summary>
    /// Draws from a Rayleigh distribution of scale Sigma: never below 0, most often near Sigma.
    /// </summary>
    public class RayleighDistribution
    {
        public double Sigma { get; set; } = 1.0;

        public double NextDouble()
        {
            return Sigma * Math.Sqrt(-2.0 * Math.Log(1.0 - Session.RndGenerator.NextDouble()));
        }
    }
}
