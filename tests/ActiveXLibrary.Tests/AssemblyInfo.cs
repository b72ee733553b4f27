using Xunit;

// 控件共用静态上传队列和Windows Forms界面线程，测试逐个运行
[assembly: CollectionBehavior(DisableTestParallelization = true)]
