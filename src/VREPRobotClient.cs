using System;
using Clarion;
using Clarion.Framework;
using Clarion.Framework.Core;
using Clarion.Framework.Templates;

public class VREPRobotClient
{
  public VREPRobotClient() {}
  public static int Main(string[] args)
  {
    //default values
    string Host = "127.0.0.1";
    int Port = 35000;
    int totalReps = 100;
    int currentReps = 0;

    // The first argument replaces the host and the second the port. A non-numeric port makes
    // Convert.ToInt64 throw, which ends the program.
    if (args.Length >= 1)
      Host = args[0];
    if (args.Length >= 2)
      Port = (int)Convert.ToInt64(args[1]);
 
    //Clarion implementation
    //Description of the World

    System.Console.WriteLine("Initializing the vRepClarion...");

    System.Console.WriteLine("Connecting to vHappy on [ " + Host +" : " + Port +" ]");
    ClientSocket CS = new ClientSocket();
    // The connection is opened before the agent is built, so a refused connection throws here and
    // nothing else runs.
    CS.connect(Host, Port);  

    //Agent's DIMENSIONS
    DimensionValuePair Sleft = World.NewDimensionValuePair<String, String>("Movement","Left");
    DimensionValuePair Sfront = World.NewDimensionValuePair<String, String>("Movement","Front");
    DimensionValuePair Sstop = World.NewDimensionValuePair<String, String>("Movement","Stop");
    DimensionValuePair Sreverse = World.NewDimensionValuePair<String, String>("Movement","Reverse");
    DimensionValuePair Sright = World.NewDimensionValuePair<String, String>("Movement","Right");
   
    //Agent's ACTIONS
    ExternalActionChunk mLeft = World.NewExternalActionChunk("Left",true);
    ExternalActionChunk mFront = World.NewExternalActionChunk("Front",true);
    ExternalActionChunk mStop = World.NewExternalActionChunk("Stop",true);
    ExternalActionChunk mReverse = World.NewExternalActionChunk("Reverse",true);
    ExternalActionChunk mRight = World.NewExternalActionChunk("Right",true);

    //Agent Initialization and decision network
    Agent vRepRobot=World.NewAgent("vRepRobot");  
    // The inputs and outputs are added to the network before Commit attaches it to the agent. The
    // two parameters are set afterwards.
    SimplifiedQBPNetwork ACS = AgentInitializer.InitializeImplicitDecisionNetwork<SimplifiedQBPNetwork>(vRepRobot, SimplifiedQBPNetwork.Factory);
    ACS.Input.Add(Sleft, null);
    ACS.Input.Add(Sfront, null);
    ACS.Input.Add(Sstop, null);
    ACS.Input.Add(Sreverse, null);
    ACS.Input.Add(Sright, null);
    ACS.Output.Add(mLeft, null);
    ACS.Output.Add(mFront, null);
    ACS.Output.Add(mStop, null);
    ACS.Output.Add(mReverse, null);
    ACS.Output.Add(mRight, null);
    vRepRobot.Commit(ACS);
    ACS.Parameters.LEARNING_RATE = 1.0;
    vRepRobot.ACS.Parameters.PERFORM_RER_REFINEMENT = false;

    System.Console.WriteLine("Running the Simple v-rep Clarion Controller...");
    Random random = new Random();
    //agent learning loop
    for (int repetitions = 0; repetitions < totalReps; repetitions++)
    {
            
      //Generating random perception of the world
      SensoryInformation si = World.NewSensoryInformation(vRepRobot);
      // NextDouble returns a value in [0,1), and each branch covers a width of 0.2, so each
      // movement has a probability of 0.2. For example, a draw of 0.45 fails the first two tests
      // and passes draw < 0.6. That sets Right to maximum activation and sends "moveRight".
      double draw = random.NextDouble();
  
       if(draw < 0.2){ 
        si.Add(Sleft, vRepRobot.Parameters.MAX_ACTIVATION);
        si.Add(Sfront, vRepRobot.Parameters.MIN_ACTIVATION);
        si.Add(Sstop, vRepRobot.Parameters.MIN_ACTIVATION);
        si.Add(Sreverse, vRepRobot.Parameters.MIN_ACTIVATION);
        si.Add(Sright, vRepRobot.Parameters.MIN_ACTIVATION);
        // The command reflects the random perception, not the agent's choice, and it is sent
        // before the agent decides. No reply is read.
        CS.send("moveLeft");
       }else if(draw < 0.4){
        si.Add(Sleft, vRepRobot.Parameters.MIN_ACTIVATION);
        si.Add(Sfront, vRepRobot.Parameters.MAX_ACTIVATION);
        si.Add(Sstop, vRepRobot.Parameters.MIN_ACTIVATION);
        si.Add(Sreverse, vRepRobot.Parameters.MIN_ACTIVATION);
        si.Add(Sright, vRepRobot.Parameters.MIN_ACTIVATION);
        CS.send("moveFront");
       }else if(draw < 0.6){
        si.Add(Sleft, vRepRobot.Parameters.MIN_ACTIVATION);
        si.Add(Sfront, vRepRobot.Parameters.MIN_ACTIVATION);
        si.Add(Sstop, vRepRobot.Parameters.MIN_ACTIVATION);
        si.Add(Sreverse, vRepRobot.Parameters.MIN_ACTIVATION);
        si.Add(Sright, vRepRobot.Parameters.MAX_ACTIVATION);
        CS.send("moveRight");
       }else if(draw < 0.8){
        si.Add(Sleft, vRepRobot.Parameters.MIN_ACTIVATION);
        si.Add(Sfront, vRepRobot.Parameters.MIN_ACTIVATION);
        si.Add(Sstop, vRepRobot.Parameters.MIN_ACTIVATION);
        si.Add(Sreverse, vRepRobot.Parameters.MAX_ACTIVATION);
        si.Add(Sright, vRepRobot.Parameters.MIN_ACTIVATION);
        CS.send("moveReverse");
       }else{
        si.Add(Sleft, vRepRobot.Parameters.MIN_ACTIVATION);
        si.Add(Sfront, vRepRobot.Parameters.MIN_ACTIVATION);
        si.Add(Sstop, vRepRobot.Parameters.MAX_ACTIVATION);
        si.Add(Sreverse, vRepRobot.Parameters.MIN_ACTIVATION);
        si.Add(Sright, vRepRobot.Parameters.MIN_ACTIVATION);
        CS.send("stop");
      }
      //Agent Interacting with the world
      vRepRobot.Perceive(si);
      ExternalActionChunk ChosenChunk = vRepRobot.GetChosenExternalAction(si);

	// The reward is 1.0 only when the dimension paired with the chosen action has maximum
	// activation. For example, if Front is active and the agent picks Left, si[Sleft] is
	// MIN_ACTIVATION and the feedback is 0.0. A choice outside the five actions gets no feedback.
	if (ChosenChunk == mLeft){
        if (si[Sleft] == vRepRobot.Parameters.MAX_ACTIVATION){
          vRepRobot.ReceiveFeedback(si, 1.0);
        }else{
          vRepRobot.ReceiveFeedback(si, 0.0);
        }
	} else if (ChosenChunk == mFront){
        if (si[Sfront] == vRepRobot.Parameters.MAX_ACTIVATION){
          vRepRobot.ReceiveFeedback(si, 1.0);
        }else{
          vRepRobot.ReceiveFeedback(si, 0.0);
        }

	} else if (ChosenChunk == mStop){
        if (si[Sstop] == vRepRobot.Parameters.MAX_ACTIVATION){
          vRepRobot.ReceiveFeedback(si, 1.0);
        }else{
          vRepRobot.ReceiveFeedback(si, 0.0);
        }
	} else if (ChosenChunk == mReverse){
        if (si[Sreverse] == vRepRobot.Parameters.MAX_ACTIVATION){
          vRepRobot.ReceiveFeedback(si, 1.0);
        }else{
          vRepRobot.ReceiveFeedback(si, 0.0);
        }
	} else if (ChosenChunk == mRight){
        if (si[Sright] == vRepRobot.Parameters.MAX_ACTIVATION){
          vRepRobot.ReceiveFeedback(si, 1.0);
        }else{
          vRepRobot.ReceiveFeedback(si, 0.0);
        }
        }
        
      // This holds the percentage of trials done. After the trial with repetitions 49, it is
      // (50/100)*100 = 50.
      currentReps = (int)((repetitions + 1.0) / totalReps * 100.0);
      // The one-second pause per trial makes the run take at least 100 seconds.
      System.Threading.Thread.Sleep(1000);

      }
      System.Console.WriteLine("Results for the Simple v-rep Clarion Controller");
      System.Console.WriteLine("At the end of the task, v-rep robot had learned the following rules:");

      // Each committed item of the implicit decision network is printed through its ToString.
      foreach (ICommitable commitableRule in vRepRobot.GetInternals(Agent.InternalContainers.ImplicitDecisionNetwork))
        {
          System.Console.WriteLine(commitableRule);
        }

      System.Console.WriteLine("Killing the agent to end the program...");
      vRepRobot.Die();
      System.Console.WriteLine("The agent is Dead!");
      System.Console.Write("Exiting...");
      // "bye" is sent after the agent dies and before disconnect shuts down and closes the socket.
      CS.send("bye");
      CS.disconnect();



	return 0;
  }
}
