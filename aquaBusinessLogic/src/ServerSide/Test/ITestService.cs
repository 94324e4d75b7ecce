namespace aqua.BusinessLogic.ServerSide.Test
{
  /// <summary>
  /// Test hooks (only with EnableTesting).
  /// </summary>
  public interface ITestService
  {
    void Reinitialize();

    void InitializeDataAccess();
  }
}
