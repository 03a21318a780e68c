// Stands in for the CLARION library: a small working replacement, written from its callers in
// src/VREPRobotClient.cs, of the members that they call. It extracts no explicit rules.
using System;
using System.Collections.Generic;
using System.Linq;
using Clarion.Framework;
using Clarion.Framework.Core;
using Clarion.Framework.Templates;

namespace Clarion
{
  public static class World
  {
    public static DimensionValuePair NewDimensionValuePair<TDim, TVal>(TDim dimension, TVal value)
    {
      return new DimensionValuePair(dimension, value);
    }

    // the flag is taken as the caller gives it; this replacement has no use for it
    public static ExternalActionChunk NewExternalActionChunk(string label, bool flag)
    {
      return new ExternalActionChunk(label);
    }

    // likewise the name
    public static Agent NewAgent(string name)
    {
      return new Agent();
    }

    public static SensoryInformation NewSensoryInformation(Agent agent)
    {
      return new SensoryInformation(agent);
    }
  }

  public static class AgentInitializer
  {
    public static T InitializeImplicitDecisionNetwork<T>(Agent agent, Func<Agent, T> factory)
    {
      return factory(agent);
    }
  }
}

namespace Clarion.Framework
{
  public class DimensionValuePair
  {
    private readonly object dimension, value;

    internal DimensionValuePair(object dimension, object value)
    {
      this.dimension = dimension;
      this.value = value;
    }

    public override string ToString()
    {
      return dimension + ": " + value;
    }
  }

  public class ExternalActionChunk
  {
    private readonly string label;

    internal ExternalActionChunk(string label)
    {
      this.label = label;
    }

    public override string ToString()
    {
      return label;
    }
  }

  // the activations that an agent perceives; a pair that was not added has the agent's minimum
  public class SensoryInformation
  {
    private readonly Agent agent;
    private readonly Dictionary<DimensionValuePair, double> activations = new Dictionary<DimensionValuePair, double>();

    internal SensoryInformation(Agent agent)
    {
      this.agent = agent;
    }

    public void Add(DimensionValuePair pair, double activation)
    {
      activations.Add(pair, activation);
    }

    public double this[DimensionValuePair pair]
    {
      get { return activations.TryGetValue(pair, out double activation) ? activation : agent.Parameters.MIN_ACTIVATION; }
    }
  }
}

namespace Clarion.Framework.Core
{
  public interface ICommitable {}

  public class Agent
  {
    public enum InternalContainers { ImplicitDecisionNetwork }

    public class AgentParameters
    {
      public double MAX_ACTIVATION = 1.0;
      public double MIN_ACTIVATION = 0.0;
    }

    public class ACSParameters
    {
      public bool PERFORM_RER_REFINEMENT;
    }

    public class ActionCenteredSubsystem
    {
      public readonly ACSParameters Parameters = new ACSParameters();
    }

    public readonly AgentParameters Parameters = new AgentParameters();
    public readonly ActionCenteredSubsystem ACS = new ActionCenteredSubsystem();
    private SimplifiedQBPNetwork network;
    private readonly Dictionary<SensoryInformation, ExternalActionChunk> chosen = new Dictionary<SensoryInformation, ExternalActionChunk>();

    public void Commit(SimplifiedQBPNetwork network)
    {
      network.Build();
      this.network = network;
    }

    public void Perceive(SensoryInformation si)
    {
      chosen[si] = network.Choose(si);
    }

    public ExternalActionChunk GetChosenExternalAction(SensoryInformation si)
    {
      return chosen[si];
    }

    public void ReceiveFeedback(SensoryInformation si, double reward)
    {
      network.Learn(si, chosen[si], reward);
      chosen.Remove(si);
    }

    public IEnumerable<ICommitable> GetInternals(InternalContainers container)
    {
      if (network != null)
        yield return network;
    }

    public void Die()
    {
      network = null;
      chosen.Clear();
    }
  }
}

namespace Clarion.Framework.Templates
{
  // a feed-forward network of sigmoid units with one hidden layer, whose outputs are the Q-values
  // of its Output chunks; it learns by simplified Q-learning: the chosen output moves towards the reward,
  // and that error, taken as it is at the outputs, is back-propagated
  public class SimplifiedQBPNetwork : ICommitable
  {
    public class Layer<T> : List<T>
    {
      // the setting is taken as the caller gives it; this replacement has no use for it
      public void Add(T item, object setting)
      {
        Add(item);
      }
    }

    public class NetworkParameters
    {
      public double LEARNING_RATE = 0.1;
    }

    private const int HIDDEN_UNITS = 20;
    private const double TEMPERATURE = 0.1;

    public readonly Layer<DimensionValuePair> Input = new Layer<DimensionValuePair>();
    public readonly Layer<ExternalActionChunk> Output = new Layer<ExternalActionChunk>();
    public readonly NetworkParameters Parameters = new NetworkParameters();
    private readonly Agent agent;
    private readonly Random random = new Random();
    // one row a unit, its last column the bias
    private double[,] hiddenWeights, outputWeights;

    private SimplifiedQBPNetwork(Agent agent)
    {
      this.agent = agent;
    }

    public static SimplifiedQBPNetwork Factory(Agent agent)
    {
      return new SimplifiedQBPNetwork(agent);
    }

    internal void Build()
    {
      hiddenWeights = RandomWeights(HIDDEN_UNITS, Input.Count + 1);
      outputWeights = RandomWeights(Output.Count, HIDDEN_UNITS + 1);
    }

    // draws an output by a Boltzmann distribution of the Q-values
    internal ExternalActionChunk Choose(SensoryInformation si)
    {
      double[] weights = Forward(Inputs(pair => si[pair]), out _).Select(q => Math.Exp(q / TEMPERATURE)).ToArray();
      double draw = random.NextDouble() * weights.Sum();
      int chosen = 0;
      while (chosen < weights.Length - 1 && (draw -= weights[chosen]) > 0)
        chosen++;
      return Output[chosen];
    }

    internal void Learn(SensoryInformation si, ExternalActionChunk action, double reward)
    {
      double[] input = Inputs(pair => si[pair]);
      double[] hidden;
      double[] q = Forward(input, out hidden);
      int a = Output.IndexOf(action);
      double delta = reward - q[a];
      double rate = Parameters.LEARNING_RATE;
      for (int h = 0; h < HIDDEN_UNITS; h++)
      {
        double hiddenDelta = delta * outputWeights[a, h] * hidden[h] * (1 - hidden[h]);
        outputWeights[a, h] += rate * delta * hidden[h];
        for (int i = 0; i < input.Length; i++)
          hiddenWeights[h, i] += rate * hiddenDelta * input[i];
        hiddenWeights[h, input.Length] += rate * hiddenDelta;
      }
      outputWeights[a, HIDDEN_UNITS] += rate * delta;
    }

    // a line for each Input pair: the action that ranks first when that pair alone is active
    public override string ToString()
    {
      return string.Join(Environment.NewLine, Input.Select(active =>
      {
        double[] q = Forward(Inputs(pair => pair == active ? agent.Parameters.MAX_ACTIVATION : agent.Parameters.MIN_ACTIVATION), out _);
        int best = Array.IndexOf(q, q.Max());
        return "If " + active + ", then " + Output[best] + " (Q = " + q[best].ToString("0.00") + ")";
      }));
    }

    private double[] Inputs(Func<DimensionValuePair, double> activation)
    {
      return Input.Select(activation).ToArray();
    }

    private double[] Forward(double[] input, out double[] hidden)
    {
      hidden = Activate(hiddenWeights, input);
      return Activate(outputWeights, hidden);
    }

    private static double[] Activate(double[,] weights, double[] input)
    {
      double[] output = new double[weights.GetLength(0)];
      for (int o = 0; o < output.Length; o++)
      {
        double sum = weights[o, input.Length];
        for (int i = 0; i < input.Length; i++)
          sum += weights[o, i] * input[i];
        output[o] = 1.0 / (1.0 + Math.Exp(-sum));
      }
      return output;
    }

    private double[,] RandomWeights(int rows, int columns)
    {
      double[,] weights = new double[rows, columns];
      for (int r = 0; r < rows; r++)
        for (int c = 0; c < columns; c++)
          weights[r, c] = 2 * random.NextDouble() - 1;
      return weights;
    }
  }
}
