/*
 * Hands waiting tasks to task components, taking at most one task from the queue of each task type
 * that has no running task. The shared wait handle is waited on and reset so that one caller at a
 * time walks the queues and the running-task table, and finally sets it again even after a
 * failure. Each chosen task runs through its component's ExecuteTask asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRONOR.Common.AgentInterface.TaskComponent;
using PRIRONOR.Common.AgentParams;
using PRIRONOR.Framework.LogManager;

namespace PRIRONOR.Common.AgentService
{
    public partial class MTCommonAgent
    {
        /// <summary>
        /// 启动任务，每种任务类型同时只运行一个任务
        /// </summary>
        private void StartTask()
        {
            try
            {
                //线程同步
                this._waitHandle.WaitOne();
                this._waitHandle.Reset();

                foreach (KeyValuePair<Int32, Queue<CommonAgentIOParams>> waiting in this._CurrentWaitingTasks)
                {
                    if (waiting.Value.Count == 0 || this.RunningTasks.ContainsKey(waiting.Key))
                    {
                        continue;
                    }

                    // First throws when no loaded task component has this type. The outer catch
                    // then logs it, the task stays queued because Dequeue has not run, and later
                    // types are not handled on this call.
                    ITaskComponent component = this._taskModules.First(o => o.Value.TaskType == waiting.Key).Value;
                    CommonAgentIOParams task = waiting.Value.Dequeue();
                    // The type is recorded before the asynchronous start, so a later call skips
                    // this type while the entry remains.
                    this.RunningTasks.Add(waiting.Key, task.TaskID);
                    this.RunningTask = true;

                    //异步执行任务
                    ExecuteTask h = new ExecuteTask(component.ExecuteTask);
                    h.BeginInvoke(task, ar =>
                    {
                        try
                        {
                            // EndInvoke rethrows any exception that ExecuteTask let escape, so
                            // that exception reaches the catch below.
                            h.EndInvoke(ar);
                        }
                        catch (Exception ex) //组件未报告即抛出：按任务错误处理
                        {
                            this.TaskErrorTask(component, new CommonAgentTaskParams { TaskID = task.TaskID, TaskType = task.TaskType, TaskStatus = TaskStatusEnum.ERROR, ErrorCode = ErrorCodeEnum.ERROR, ErrorMessage = ex.Message });
                        }
                    }, null);
                }
            }
            catch (Exception ex)
            {
                MTLogger.WriteLog(ex.Message, ex, LogLevel.Error);
            }
            finally
            {
                this._waitHandle.Set();
            }
        }
    }
}
