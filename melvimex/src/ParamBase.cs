/*
 * Holds one animatable parameter value of a generic type and a time-ordered list of keyframes, and
 * samples it at a given time by interpolating between the keyframes on either side. Static core
 * helpers edit the list. They insert keyframes in time order and merge any keyframe whose time
 * already exists. The editing methods take the Monitor lock on lockObject around their work.
 * Recording takes three calls: BeginRecord turns isRecording on, Record appends to a separate
 * temporary list, and FinishRecord merges that list into the main one, replacing the stored
 * keyframes in the recorded span. While recording, GetValue samples the temporary list, and a
 * GroupStart role on a keyframe marks where a new group of times begins.
 */
using System;
using System.Collections.Generic;
using System.Xml;//アニメーションデータセーブ用

namespace melvimex
{
	/// <summary>
	/// Derived types supply value equality, XML save and load, and copying from another parameter;
	/// the base holds both keyframe lists and the lock that guards them.
	/// </summary>
	public abstract class ParamBase<Type> : IParamWithKeyframe
	{
		/// <summary>
		/// Kept in ascending time order by addKeyframeCore's insertion; the sampling in
		/// getValueCore and the range checks in FinishRecord and CanShiftKeyframe depend on that
		/// order.
		/// </summary>
		protected List<IParamKeyframe<Type>> PrivateKeyframeList;//キーフレームリスト

		/// <summary>
		/// Returned by getValueCore when the parameter is animated and has keyframes but Enable is
		/// false.
		/// </summary>
		protected Type DefaultValue;
		/// <summary>
		/// Also overwritten with each animated sample, so a later read with Animated false or no
		/// keyframes returns the last sampled value.
		/// </summary>
		protected Type backStore_ValueNotAnimated;//アニメーションを実行した結果の値

		//スレッありアクセス処理ロック
		protected object lockObject;

		//新規にレコードした特記情報キーフレームのリストの一時記憶場所
		protected List<IParamKeyframe<Type>> tempKeyframeList;
		
		//時間を更新してレコードするためのフラッグ
		protected bool isRecording;


		//抽象クラス
		public abstract bool IsSameValue(Type a,Type b);


		//プロパティ

		public virtual IList<IParamKeyframe<Type>> KeyframeList { get { return PrivateKeyframeList.AsReadOnly(); } }

		/// <summary>
		/// Like KeyframeList, this builds a new read-only wrapper on each read; the keyframe
		/// objects it hands out are the stored ones, so their Time or Value can still be changed
		/// through it.
		/// </summary>
		public virtual IList<IParamKeyframe<Type>> TempKeyframeList { get { return tempKeyframeList.AsReadOnly(); } }//設定不可

		/// <summary>
		/// Checked only on the animated path with keyframes present; with Animated false it has no
		/// effect on GetValue.
		/// </summary>
		public virtual bool Enable { get;set; }

		public virtual bool Visible { get;set; }

		/// <summary>
		/// When false, getValueCore skips the keyframes entirely and returns ValueNotAnimated.
		/// </summary>
		public virtual bool Animated { get;set; }

		public virtual string Name { get;set; }//時間軸ウインドウ

		public virtual string CharCode { get;set; }

		public virtual string GroupName { get;set; }

		public virtual bool IsExpanded { get;set; }//時間軸ウインドウの折りたたみ展開するか

		public virtual bool AnimationIsEnable { get; set; }

		/// <summary>
		/// Virtual so a derived type can constrain writes; getValueCore also writes every animated
		/// sample through this setter.
		/// </summary>
		public virtual Type ValueNotAnimated {
			get{return backStore_ValueNotAnimated;}
			set{backStore_ValueNotAnimated=value;}
		}

		//クリティカルセクションロック
		protected void @lock()
		{
			// Each call must be paired with unLock in a finally block, as the public methods do,
			// or the lock stays held after an exception.
			System.Threading.Monitor.Enter(lockObject);
		}

		protected void unLock()
		{
			System.Threading.Monitor.Exit(lockObject);
		}
		
		//与えられたリストにキーフレームを適用したキーフレームを返す
		protected static IParamKeyframe<Type> addKeyframeCore(List<IParamKeyframe<Type>> keyframes, IParamKeyframe<Type> keyframe)
		{
			// Defaults to overwrite mode, which inserts in time order rather than only appending.
			return addKeyframeCore(keyframes,keyframe,true);
		}
		/// <summary>
		/// Returns null when the keyframe was inserted, or the existing keyframe it collided with,
		/// in which case nothing is inserted. Overwrite mode inserts before the first later
		/// keyframe: times 0,10,20 plus 15 gives 0,10,15,20. Without overwrite it only appends
		/// after the last: adding 15 there returns the keyframe at 20 and adds nothing, while
		/// adding 25 appends.
		/// </summary>
		protected static IParamKeyframe<Type> addKeyframeCore(List<IParamKeyframe<Type>> keyframes, IParamKeyframe<Type> keyframe, bool isOverWrite)
		{
			int insertPos=keyframes.Count;
			IParamKeyframe<Type> old_keyframe = null;
			for(int key_i=0;key_i<keyframes.Count;key_i++)
			{
				IParamKeyframe<Type> a=keyframes[key_i];
				// An equal time updates the stored keyframe's value in both modes; the passed
				// keyframe object itself is not stored.
				if(a.Time==keyframe.Time)
				{
					old_keyframe = a;
					//値だけ上書きをする
					a.Value=keyframe.Value;
					break;
				}
				else if(isOverWrite&&a.Time>keyframe.Time)//구해낸 초기의 위치(단 한번)
				{
					// Only overwrite mode takes a middle position; otherwise insertPos stays at
					// the end of the list.
					insertPos = key_i;
					break;
				}
			}

			//上書きしない場合は最後のキーフレームより後の時間のみ追加する
			if(!isOverWrite&&keyframes.Count>0)
			{
				//最後のキーフレーム
				IParamKeyframe<Type> a=keyframes[keyframes.Count-1];
				// An earlier or equal time is refused; reporting the last keyframe as the
				// collision blocks the insert below.
				if(keyframe.Time<=a.Time)
				{
					old_keyframe=a;
				}
			}
            if (old_keyframe == null)
            {
                keyframes.Insert(insertPos, keyframe);
            }
			
			return old_keyframe;
		}

		//与えられたリストにキーフレームを削除したキーフレームを返す
		protected static IParamKeyframe<Type> removeKeyframeCore(List<IParamKeyframe<Type>> keyframes, long time)
		{
			IParamKeyframe<Type> old_keyframe = null;

			// Times are unique in a list built by addKeyframeCore, so stopping at the first match
			// removes the one keyframe at that time; null means none matched and the list is
			// unchanged.
			foreach(IParamKeyframe<Type> keyframe in keyframes)
			{
				if(keyframe.Time==time)
				{
					old_keyframe = keyframe;
					break;
				}
			}
			if(old_keyframe != null)
			{
				keyframes.Remove(old_keyframe);
			}
			return old_keyframe;
		}

		//コアGetValue
		protected Type getValueCore(List<IParamKeyframe<Type>> keyframes, long time)
		{
			// Not animated, or animated with an empty list, falls through to ValueNotAnimated at
			// the end.
			if(Animated)
			{
				if(keyframes.Count != 0)
				{
					if(!Enable)
					{
						return DefaultValue;
					}

					Type v;
					if(keyframes.Count>0)
					{
						IParamKeyframe<Type> left_keyframe=null;
						IParamKeyframe<Type> right_keyframe=null;
						bool is_found=false;
					    // Finds the first keyframe at or after time (right) and the one before it
					    // (left); the scan relies on ascending order.
					    foreach(IParamKeyframe<Type> k in keyframes)
						{
							right_keyframe=k;
							if(time <= right_keyframe.Time)
                            {
								is_found=true;
                                break;
                            }
							left_keyframe=right_keyframe;
						}
						//最後のキーフレームより後の時間
						if(!is_found)
						{
							// Past the last keyframe, the value holds at the last keyframe's
							// value.
							v=keyframes[keyframes.Count-1].Value;
						}
						//foreach外でrightキーフレームに依ってはleftキーフレームが見つかってないことあり
						else if(left_keyframe == null)//それがあるならば場所は一番最初のキーフレーム
						{
							// Before or at the first keyframe, the value holds at the first
							// keyframe's value.
							v=right_keyframe.Value;
						}
						else
						{
							double ratioValue;
							//サンプルがレフトキーフレームと時間が同じ時
							if(right_keyframe.Time==left_keyframe.Time)
							{
								ratioValue=0.0;
							}
							else
							{
								double dif=time-left_keyframe.Time;
								// The ratio falls from 1 at left to 0 at right: with left 10 and
								// right 20, time 12 gives dif 2 and ratio 1-2/10 = 0.8, and time
								// 15 gives 0.5. A time equal to a keyframe's time picks that
								// keyframe as right, giving ratio 0.
								ratioValue=1.0-dif/(right_keyframe.Time-left_keyframe.Time);
							}
							v=left_keyframe.InterpolateValue(right_keyframe.Value,ratioValue);
						}


					}
					else
					{
						v=DefaultValue;
					}
					// Caches the sample through the virtual setter, which a derived type may
					// constrain; the returned v is the raw sample.
					ValueNotAnimated=v;
					return v;
				}
			}
			return ValueNotAnimated;
		}

		//PrivateKeyframeListを深いコピー
		protected static void CopyKeyframe(ParamBase<Type> dest_param_base,ParamBase<Type> src_param_base)
		{
			// A memberwise clone shares the source's list objects; assigning new lists separates
			// them before the copies go in, and leaves the temporary list empty.
			dest_param_base.PrivateKeyframeList = new List<IParamKeyframe<Type>>();
			dest_param_base.tempKeyframeList = new List<IParamKeyframe<Type>>();
			
			// Copies enter through dest's virtual AddKeyframe, so a derived override such as a
			// range clamp applies to them.
			foreach(IParamKeyframe<Type> keyframe in src_param_base.PrivateKeyframeList)
			{
				//コピー
				IParamKeyframe<Type> copy_keyframe = (IParamKeyframe<Type>)keyframe.deepCopy();
				//コピーを挿入する
				dest_param_base.AddKeyframe(copy_keyframe);
			}
		}

		/// <summary>
		/// Splits the times into groups, starting a new group at each GroupStart keyframe unless
		/// the current group is still empty. Roles GroupStart@0, plain@5, GroupStart@10, plain@15
		/// give [[0,5],[10,15]]; a list with no GroupStart gives one group, and an empty list gives
		/// no groups.
		/// </summary>
		protected static List<List<long>> getKeyframeTimeGourpCore(IList<IParamKeyframe<Type>> keyframes)
		{
			List<List<long>> timeGroupList = new List<List<long>>();
			List<long> timeList=new List<long>();
			for(int keyframe_i=0;keyframe_i<keyframes.Count;keyframe_i++)
			{
				IParamKeyframe<Type> keyframe=keyframes[keyframe_i];
				if(keyframe.RoleID==KeyframeRoleID.GroupStart&&timeList.Count>0)//새로운 그룹을 발견했을 경우에는 기존의 timeList 내용을 추가합니다.
				{
					timeGroupList.Add(timeList);
					timeList=new List<long>();
				}
				
				timeList.Add(keyframe.Time);
				
				// The last group is closed here, since no later GroupStart will flush it.
				if(keyframe_i==keyframes.Count-1)
				{
					timeGroupList.Add(timeList);
				}
			}
			return timeGroupList;
		}



		//コンストラクタ
		public ParamBase(string name,string code,Type default_val,string group)
		{
			// Animated is left false here and in the other constructors, so a new parameter
			// returns ValueNotAnimated, which starts as the default.
			PrivateKeyframeList = new List<IParamKeyframe<Type>>();
			
			DefaultValue = default_val;
			backStore_ValueNotAnimated = default_val;
			Enable = true;
			Visible = true;

			Name = name;
			CharCode = code;
			GroupName = group;
			IsExpanded = true;//これは初期は常にtrue
			AnimationIsEnable = false;

			//ロックオブジェクト
			lockObject = new object();
			
			tempKeyframeList= new List<IParamKeyframe<Type>>();
			isRecording = false;
		}



		public ParamBase(string name,string code,Type default_val,bool visible)
		{
			PrivateKeyframeList = new List<IParamKeyframe<Type>>();
			
			DefaultValue = default_val;
			backStore_ValueNotAnimated = default_val;

			Enable = true;
			Visible = visible;

			Name = name;
            CharCode = code;
            GroupName = "";
			IsExpanded = true;//これは初期は常にtrue
			AnimationIsEnable = false;

			//ロックオブジェクト
			lockObject = new object();
			
			tempKeyframeList= new List<IParamKeyframe<Type>>();
			isRecording = false;
		}

		public ParamBase(string name,string code,Type default_val)
		{
			PrivateKeyframeList = new List<IParamKeyframe<Type>>();
			
			DefaultValue = default_val;
			backStore_ValueNotAnimated = default_val;

			Enable = true;
			Visible = true;

			Name = name;
            CharCode = code;
            GroupName = "";
			IsExpanded = true;//これは初期は常にtrue
			AnimationIsEnable = false;

			//ロックオブジェクト
			lockObject = new object();
			
			tempKeyframeList= new List<IParamKeyframe<Type>>();
			isRecording = false;
		}

		

		////////////////////////////////////////////////
		//IParamBase

		public virtual object deepCopy()//派生クラスでオーバーライド
		{
			// The base returns null, so GetDeepCopy also yields null unless a derived type
			// overrides this.
			return null;
		}

		////////////////////////////////////////////////
		//IParamCore

		public virtual Type GetValue(long time)
		{
			Type value;
			try
			{
				this.@lock();//ロック
				
				// While recording, playback samples the take in progress instead of the stored
				// keyframes.
				if(isRecording)
				{
					value = getValueCore(tempKeyframeList,time);
				}
				else
				{
					value = getValueCore(PrivateKeyframeList,time);
				}

			}
			finally
			{
				// Releases the same lock that unLock does.
				System.Threading.Monitor.Exit(lockObject);
			}
			return value;
		}

		////////////////////////////////////////////////
		//IParamWithKeyFrame

		//レコード登録できない未確定キーフレームを登録
		public virtual void BeginRecord(IParamKeyframe<Type> pos_keyframe)
		{
			try
			{
				this.@lock();//ロック
				
				isRecording = true;
				// The first recorded keyframe opens a group. Its add is append-only, so it is
				// refused if the temporary list already holds a keyframe at or after its time.
				pos_keyframe.RoleID = KeyframeRoleID.GroupStart;
				addKeyframeCore(tempKeyframeList,pos_keyframe,false);

			}
			finally
			{
				unLock();
			}


		}
		//派生クラスでオーバーライド
		public virtual void BeginRecord(long time)
		{

		}
		public virtual IParamKeyframe<Type> AddKeyframe(IParamKeyframe<Type> keyframe)
		{
			IParamKeyframe<Type> old_keyframe=null;
			try
			{
				this.@lock();//ロック
				
				// Overwrite mode: a keyframe at an existing time updates that keyframe's value and
				// returns it; a new time is inserted in order and null is returned.
				old_keyframe = addKeyframeCore(PrivateKeyframeList,keyframe,true);

			}
			finally
			{
				unLock();
			}
			return old_keyframe;
		}
		//派生クラスでオーバーライド
		public virtual bool AddKeyframe(long time)
		{

			return false;
		}

		public virtual IParamKeyframe<Type> Record(IParamKeyframe<Type> keyframe)
		{
			IParamKeyframe<Type> old_keyframe=null;
			try
			{
				this.@lock();//ロック
				
				// Outside BeginRecord and FinishRecord, nothing is stored and null is returned.
				if(isRecording)
				{
					// Append-only, so keyframes must arrive in increasing time; a time at or
					// before the last recorded one returns that last keyframe and is dropped.
					old_keyframe = addKeyframeCore(tempKeyframeList,keyframe,false);
				
				}

			}
			finally
			{
				unLock();
			}
			return old_keyframe;
		}

		//レコード停止とキーフレームの登録
		public virtual void FinishRecord(IParamKeyframe<Type> keyframe)
		{
			try
			{
				this.@lock();//ロック
				
				// Without a prior BeginRecord the call does nothing, and the passed keyframe is
				// not stored.
				if(isRecording)
				{
					addKeyframeCore(tempKeyframeList,keyframe,false);
				
					//一時記憶リストの最初と最後のキーフレームの時間を記憶
					long start_time=tempKeyframeList[0].Time;
					long end_time=tempKeyframeList[tempKeyframeList.Count-1].Time;
					//一時記憶リストに含まれる既存のキーフレームは上書きするので削除する
					List<IParamKeyframe<Type>> remove_keyframes=new List<IParamKeyframe<Type>>();
					int change_start_index=0;
					// Scans backward from the end. Keyframes after end_time are passed over, those
					// in [start_time,end_time] are collected, and the scan stops at the first
					// keyframe before start_time. With stored times 0,10,20,30,40 and a take
					// spanning 15..25, 20 is collected, the scan stops at 10 (index 1), and
					// change_start_index becomes 2.
					for(int key_i=PrivateKeyframeList.Count-1;key_i>=0;key_i--)
					{
						IParamKeyframe<Type> a=PrivateKeyframeList[key_i];
						if(a.Time>=start_time && a.Time<=end_time)
						{
							remove_keyframes.Add(a);
						}
						else if(a.Time<start_time) //開始時間より前のキーフレームが見つかったら、その次の位置を記憶
						{
							change_start_index=key_i+1;
							break;
						}
					}
					//削除の実施
					foreach(IParamKeyframe<Type> a in remove_keyframes)
					{
						this.PrivateKeyframeList.Remove(a);
					}
					// Nothing before change_start_index is removed, so after removal that index
					// holds the first keyframe after end_time (30 in the example), which becomes
					// GroupStart. With no keyframe before the take, the index stays 0 and marks
					// the same keyframe.
					if(this.PrivateKeyframeList.Count>change_start_index)//記録区間の直後のキーフレームをグループの始点にする
					{
						this.PrivateKeyframeList[change_start_index].RoleID=KeyframeRoleID.GroupStart;
					}

					//一時記憶リストを時間で整列
					tempKeyframeList.Sort(new ParamKeyframeComparer<Type>());
					// Re-marks the earliest keyframe in case sorting moved a different one to the
					// front.
					tempKeyframeList[0].RoleID = KeyframeRoleID.GroupStart;

					
					
					
					//一時記憶リストをキーフレームリストに登録（必須に残す）
					foreach(IParamKeyframe<Type> tempkeyframeitem in tempKeyframeList)
					{
						// Uses the static core rather than the virtual AddKeyframe, so derived
						// overrides of AddKeyframe do not run on recorded keyframes. The in-range
						// keyframes were removed above, so each recorded keyframe lands at a free
						// time.
						addKeyframeCore(PrivateKeyframeList,tempkeyframeitem);
					}

					// Cleared only after merging, since the same keyframe objects now live in the
					// main list.
					tempKeyframeList.Clear();
					
					//記録モード終了
					isRecording = false;
				}

			}
			finally
			{
				unLock();
			}
		}

		public virtual void FinishRecord(long time)
		{

		}

		public virtual void ClearKeyframe()
		{
			try
			{
				this.@lock();//ロック

				// Clears only the stored keyframes; a take in progress in the temporary list is
				// kept.
				PrivateKeyframeList.Clear();
			
			}
			finally
			{
				unLock();
			}
		}

		public virtual bool RemoveKeyframe(List<long> times)
		{
			// Null or empty returns false without taking the lock.
			if(times==null)
			{
				return false;
			}
			if(times.Count<=0)
			{
				return false;
			}
			bool result = true;
			try
			{
				this.@lock();//ロック
				
				// Not all-or-nothing: times that exist are removed even when another time is
				// missing, which makes the result false. A time listed twice fails on its second
				// pass.
				foreach(long time in times)
				{
					if( removeKeyframeCore(PrivateKeyframeList,time) == null)
					{
						result = false;
					}

				}
			}
			finally
			{
				unLock();
			}
			return result;
		}

		public virtual bool RemoveKeyframe(long time)
		{
			bool result = false;
			try
			{
				this.@lock();//ロック
				
				result = (removeKeyframeCore(PrivateKeyframeList,time)==null) ? false : true;

			}
			finally
			{
				unLock();
			}
			return result;
		}


		public virtual bool ShiftKeyframe(long original,long shift)
		{
			bool result = false;
			try
			{
				this.@lock();//ロック
				// Remove, retime and reinsert keeps the list sorted. If another keyframe already
				// sits at the new time, overwrite mode copies the moved value onto it and drops
				// the moved object, yet the result is still true: shifting 10 by +10 in 0,10,20
				// leaves 0,20.
				IParamKeyframe<Type> shifted_keyframe = removeKeyframeCore(PrivateKeyframeList,original);
				if( shifted_keyframe != null )
				{
					
					shifted_keyframe.Time = shifted_keyframe.Time+shift;
					addKeyframeCore(PrivateKeyframeList,shifted_keyframe);
					result=true;
					
				}
				else
				{
					result=false;
				}
			}
			finally
			{
				unLock();
			}
			return result;
		}

		public virtual bool ShiftKeyframe(List<long> originals,long shift)
		{
			bool result = false;
			try
			{
				this.@lock();//ロック
				
				List<IParamKeyframe<Type>> removed_keyframes = new List<IParamKeyframe<Type>>();
				// All keyframes are removed before any is reinserted, so a moved keyframe never
				// collides with another that is also moving: shifting 0 and 10 by +10 would
				// otherwise land 0 on the keyframe still at 10.
				foreach( long ori in originals)
				{
					IParamKeyframe<Type> removed_keyframe = removeKeyframeCore(PrivateKeyframeList,ori);
					if(removed_keyframe!=null)
					{
						removed_keyframes.Add(removed_keyframe);
					}
				}
				//取得できたキーフレームが必要数に達しているとき
				if( originals.Count == removed_keyframes.Count )
				{
					// An empty originals list matches zero removals and returns true with no
					// change.
					result = true;
					for(int rem_i=0;rem_i<removed_keyframes.Count;rem_i++)
					{
						IParamKeyframe<Type> rem_keyframe = removed_keyframes[rem_i];
						rem_keyframe.Time = rem_keyframe.Time+shift;	
					}
					foreach(IParamKeyframe<Type> rem_keyframe in removed_keyframes)
					{
						// A collision merges into the existing keyframe as in the single-time
						// overload; changes already made stay, and only the result turns false.
						IParamKeyframe<Type> old_keyframe= addKeyframeCore(PrivateKeyframeList,rem_keyframe);
						if(old_keyframe!=null)//同じ時間のキーフレームが既にあったときはエラー
						{
							result=false;
						}
					}
				}
				else
				{
					// A time was missing: the removed keyframes go back unshifted.
					foreach(IParamKeyframe<Type> rem_keyframe in removed_keyframes)
					{
						addKeyframeCore(PrivateKeyframeList,rem_keyframe);
					}
				}
			}
			finally
			{
				unLock();
			}
			return result;
		}

		/// <summary>
		/// Tests, without changing anything, whether the moved keyframes can land without touching
		/// the rest. originals[0] and the last entry are taken as the smallest and largest times,
		/// so the list must be ascending and non-empty. No fixed keyframe may lie in [min,max]
		/// after shifting, and the first fixed keyframe past max must be a GroupStart unless no
		/// fixed keyframe precedes the range. With 0(GroupStart),10,20,30(GroupStart), moving 10
		/// and 20 by +5 gives 15..25 and passes; moving them by +15 gives 25..35, which holds 30,
		/// and fails.
		/// </summary>
		public virtual bool CanShiftKeyframe(List<long> originals,long shift)
		{
			bool result = true;
			try
			{
				this.@lock();//ロック
				
				
				long min_shifted_time=originals[0]+shift;

				long max_shifted_time=originals[originals.Count-1]+shift;

				
				IParamKeyframe<Type> left_keyframe=null;
				for(int k_i=0;k_i<PrivateKeyframeList.Count;k_i++)
				{
					IParamKeyframe<Type> keyframe=PrivateKeyframeList[k_i];
					
                    
					//移動するキーフレームは邪魔しない！
                    bool is_move_keyframe=false;
                    foreach (long original_time in originals)
					{
						if(keyframe.Time==original_time)
						{
							is_move_keyframe=true;
							break;
						}
					}
					if(is_move_keyframe)//移動あるキーフレームを飛ばす
					{
						continue;
					}
						
						
					// Keyframes at or before min only advance left_keyframe; the first one past
					// min decides the result.
					if(min_shifted_time<keyframe.Time)
					{
						if(keyframe.Time<=max_shifted_time)
						{
							//移動先の範囲にキーフレームが重なっている
							result = false;
							break;
						}
						if(left_keyframe==null)
						{
							//左のキーフレームはない
							break;
						}
						// left_keyframe is at most min here, so this check catches one sitting
						// exactly at min.
						if(min_shifted_time<=left_keyframe.Time)
						{
							//左のキーフレームと重なっている
							result = false;
							break;
						}
						if(keyframe.RoleID==KeyframeRoleID.GroupStart)
						{
							//右側にグループの始点があった、ならば移動してよい
							break;
						}
						
						//グループの始点じゃない右のキーフレームがあって左のキーフレームと重なってないが良くない
						result=false;
						break;
					}
					left_keyframe=keyframe;
				}
				// The last non-moving keyframe must lie before the range too.
				if(left_keyframe!=null && min_shifted_time<=left_keyframe.Time)
				{
					result = false;
				}
			}
			finally
			{
				unLock();
			}
			return result;
		}

		/// <summary>
		/// Times come back in list order, which is ascending when the list was built by
		/// addKeyframeCore.
		/// </summary>
		public virtual List<long> GetParamKeyframeTime()
		{
			List<long> times=new List<long>();
			
			foreach(IParamKeyframe<Type> keyframe in PrivateKeyframeList)
			{
				times.Add(keyframe.Time);
			}
			
			return times;
		}

		public virtual List<long> GetTempKeyframeTime()
		{

			List<long> times=new List<long>();
			
			foreach(IParamKeyframe<Type> keyframe in tempKeyframeList)
			{
				times.Add(keyframe.Time);
			}
			
			return times;
		}

		public virtual List<List<long>> GetParamKeyframeTimeGroup()
		{
			return getKeyframeTimeGourpCore(PrivateKeyframeList);
		}

		public virtual List<List<long>> GetTempKeyframeTimeGroup()
		{
			return getKeyframeTimeGourpCore(tempKeyframeList);
		}

		public virtual bool HasSameValue(IParamWithKeyframe iparam)
		{
			// Only another ParamBase of the same Type can compare equal; anything else returns
			// false.
			ParamBase<Type> src_param=iparam as ParamBase<Type>;
			if(src_param!=null)
			{
				// Compares the static value, then each keyframe pairwise by position on time, role
				// and value; Enable, Animated, the names and the temporary list are not compared.
				if(!IsSameValue(this.ValueNotAnimated,src_param.ValueNotAnimated))
				{
					return false;
				}
				
				if(this.KeyframeList.Count!=src_param.KeyframeList.Count)
				{
					return false;
				}

				for(int keyframe_i=0;keyframe_i<this.KeyframeList.Count;keyframe_i++)
				{
					IParamKeyframe<Type> mine_keyframe = this.KeyframeList[keyframe_i];
					IParamKeyframe<Type> src_keyframe = src_param.KeyframeList[keyframe_i];
					if(mine_keyframe.Time!=src_keyframe.Time)
					{
						return false;
					}
					if(mine_keyframe.RoleID!=src_keyframe.RoleID)
					{
						return false;
					}
					if(!IsSameValue(mine_keyframe.Value,src_keyframe.Value))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		public virtual object GetDeepCopy()
		{
			return this.deepCopy();
		}
		

		////////////////////////////////////////////////
		//IParamBase



		public virtual void SetValue(object val)
		{
			// The argument must be an IParam, or the cast throws InvalidCastException.
			this.setValue((IParam)val);
		}

		public abstract void save(ProjectWriter writer);

		public abstract void load(XmlReader reader);

		public abstract void setValue(IParam a);

	}
}
